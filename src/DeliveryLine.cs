/// <summary>
/// Counts delivered objects against the NumberOfObjectToReceive quota: CanReceiveObject checks the
/// count, ObjectReceived raises it, and Update recycles the line once the quota is met, unless it
/// is a reset line.
/// </summary>
public class DeliveryLine : LevelObject
{
    public int NumberOfObjectToReceive;
    public bool IsResetLine;

    private int _objectsReceived;

    protected override void Awake()
    {
        base.Awake();
        IsRecyclable = false;

        if(IsResetLine)
        {
            // Remove particle
            GetComponentInChildren<UnityEngine.ParticleSystem>().gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (!IsResetLine && NumberOfObjectToReceive != 0 && _objectsReceived >= NumberOfObjectToReceive)
        {
            LevelManager.Instance.RecycleObject(this);
        }
    }

    public bool CanReceiveObject()
    {
        // A quota of zero accepts without limit; with quota 3 it accepts while the count is 0, 1
        // or 2.
        return (NumberOfObjectToReceive == 0 || _objectsReceived < NumberOfObjectToReceive);
    }

    public void ObjectReceived()
    {
        ++_objectsReceived;
    }
}
