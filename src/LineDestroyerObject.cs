/*
 * A level object that, on entering a trigger tagged DeliveryLine whose DeliveryLine is a reset
 * line, resets itself to a fixed position unless the victory fanfare is on.
 */
using UnityEngine;

public class LineDestroyerObject : LevelObject
{
	public bool Preplaced = false;
	
    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.tag == "DeliveryLine")
        {
            DeliveryLine dl = coll.GetComponent<DeliveryLine>();

            if (dl.IsResetLine && !LevelManager.Instance.VictoryFanfareOn)
            {
                Reset();
            }
        }
    }
    
    public override void Reset()
    {
    	base.Reset();
        CachedTransform.position = new Vector3(3.25f, -13f, 201);
    }
}
