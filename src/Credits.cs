/*
 * Runs a scrolling credits roll inside this object's box collider. Awake builds a flat list of
 * entries once, from localized strings. While the list plays, the ShowCredits coroutine spawns one
 * pooled text object per entry below the previous one and waits for it to rise into view before
 * spawning the next. Update moves every active object upward and recycles the front of the queue
 * once it leaves the top. Holding the mouse on the collider scrolls seven times faster, and about
 * a second after the queue empties the roll starts again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
public class Credits : MonoBehaviour
{
    public tk2dFontData Font;
    public Color CopyrightColor;
    public Color RoleColor;
    public Color TeamColor;
    public GameObject GameLogo;

    /// <summary>
    /// Collider height in local units, read in Awake; it scales the scroll speed and sets the line
    /// above which entries are recycled.
    /// </summary>
    private float _height;
    private BoxCollider _collider;
    private List<CreditEntry> _generic = new List<CreditEntry>();
    private List<CreditGameObject> _creditGameObjectPool = new List<CreditGameObject>();
    /// <summary>
    /// Entries are enqueued in spawn order, so the front is always the highest one and is the only
    /// one checked for removal.
    /// </summary>
    private Queue<CreditGameObject> _activeGameObjects = new Queue<CreditGameObject>();
    /// <summary>
    /// Grows only while no entry is active; once it passes one second, Update restarts the roll.
    /// </summary>
    private float _timeSinceNoCredits;

    /// <summary>
    /// Fraction of the collider height travelled per second, so 0.1 with a height of 600 gives 60
    /// units per second.
    /// </summary>
    public float Speed = 0.1f;

    public Color NameColor = Color.white;

    public Credits()
    {
    }

    // Use this for initialization
    void Awake()
    {
        _collider = GetComponent<BoxCollider>();
        _height = _collider.size.y;
        FillCreditsInfo();
    }

    void OnEnable()
    {
        _timeSinceNoCredits = 0f;
        // The logo stays hidden until ShowCredits reaches the GameTitle entry and attaches it to a
        // credit object.
        GameLogo.SetActive(false);
        StartCoroutine(ShowCredits());
    }

    void OnDisable()
    {
        // Stopping the coroutine first means no entry can be enqueued after the drain loop has
        // emptied the queue.
        StopAllCoroutines();
        while (_activeGameObjects.Count > 0)
        {
            RecycleOldestCreditGameObject();
        }
    }

    // Update is called once per frame
    void Update()
    {
        bool fastForward = false;
        // Fast-forward needs both a held button and a ray whose first hit is this collider; a
        // closer collider in front blocks it.
        if (Input.GetMouseButton(0))
        {
            Ray ray = ViewManager.Instance.Camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit) && hit.collider == _collider)
            {
                fastForward = true;
            }
        }

        if (_activeGameObjects.Count == 0)
        {
            _timeSinceNoCredits += Time.deltaTime;
        }

        // Restart credits
        if (_timeSinceNoCredits > 1f)
        {
            // By the time the queue is empty, the previous ShowCredits run has finished, because
            // its last wait only ends after its last entry was enqueued.
            StartCoroutine(ShowCredits());
            _timeSinceNoCredits = 0f;
        }

        // Move
        float movement = Time.deltaTime * Speed * _height;
        if (fastForward)
        {
            movement *= 7;
        }

        foreach (CreditGameObject creditGameObject in _activeGameObjects)
        {
            creditGameObject.Transform.localPosition = new Vector3(creditGameObject.Transform.localPosition.x, creditGameObject.Transform.localPosition.y + movement, creditGameObject.Transform.localPosition.z);
        }

        // Check if it's time to destroy
        CreditGameObject oldestActive = (_activeGameObjects.Count > 0) ? _activeGameObjects.Peek() : null;
        if (oldestActive != null)
        {
            // Entries start with their top edge at local y 0, and _height is the top bound. An
            // entry is recycled once its bottom edge is above _height, and at most one per frame.
            if (oldestActive.Transform.localPosition.y > oldestActive.GetHalfHeight() + _height)
            {
                RecycleOldestCreditGameObject();
            }
        }
    }

    /// <summary>
    /// For each ';'-separated part name in Credits_Parts, the keys are built from
    /// "Credits_&lt;part&gt;_": for example, part "Dev" and role "Code" read "Credits_Dev_Code" as
    /// the title and "Credits_Dev_Code_Names" as the names. A role of "-" adds only a bar; a role
    /// starting with "NoTitle" adds names without a title. Each part ends with a bar.
    /// </summary>
    private void FillCreditsInfo()
    {
        SellariaLocalization localization = SellariaLocalization.Instance;
        _generic.Add(new CreditEntry() { Type = CreditEntryType.GameTitle, Text = localization.GetValue("GameTitle") });
        _generic.Add(new CreditEntry() { Type = CreditEntryType.Header, Text = localization.GetValue("Credits_Header") });
        string[] parts = localization.GetValue("Credits_Parts").Split(new char[] { ';' });

        for (int i = 0; i < parts.Length; i++)
        {
            string codePartKey = "Credits_" + parts[i] + "_";

            _generic.Add(new CreditEntry() { Type = CreditEntryType.PartTitle, Text = localization.GetValue(codePartKey + "Title") });

            string[] roles = localization.GetValue(codePartKey + "Roles").Split(new char[] { ';' });
            for (int j = 0; j < roles.Length; j++)
            {
                string rolePrefix = codePartKey + roles[j];
                if (roles[j] == "-")
                {
                    _generic.Add(new CreditEntry() { Type = CreditEntryType.Bar, Text = "--------" });
                    continue;
                }

                if (!roles[j].StartsWith("NoTitle"))
                {
                    string roleText = localization.GetValue(rolePrefix);
                    // Add an empty whitespace at the end only if we don't have a whitespace over there,
                    // meaning the role text has one single line.
                    if (!roleText.Contains(" "))
                    {
                        // For example, "Artist" becomes "Artist " while "Lead Artist" is left as
                        // is.
                        roleText += " ";
                    }
                    _generic.Add(new CreditEntry() { Type = CreditEntryType.RoleTitle, Text = roleText });
                }
                _generic.Add(new CreditEntry() { Type = CreditEntryType.RoleName, Text = localization.GetValue(rolePrefix + "_Names") });
            }
            _generic.Add(new CreditEntry() { Type = CreditEntryType.Bar, Text = "--------" });
        }
    }

    private IEnumerator ShowCredits()
    {
        // Size and colour carry over between iterations: Bar entries match no branch, so they
        // reuse the previous entry's style, usually the RoleName one.
        float fontSize = 1;
        Color textColor = Color.red;

        bool wavy = false;
        CreditGameObject lastCreditGameObject = null;
        for (int i = 0; i < _generic.Count; i++)
        {
            CreditEntry entry = _generic[i];
            wavy = false;
            if (entry.Type == CreditEntryType.PartTitle)
            {
                fontSize = 0.8f;
                textColor = TeamColor;
                wavy = true;
            }
            else if (entry.Type == CreditEntryType.Header)
            {
                fontSize = 0.6f;
                textColor = CopyrightColor;
            }
            else if (entry.Type == CreditEntryType.RoleTitle)
            {
                fontSize = 0.6f;
                textColor = RoleColor;
                wavy = true;

            }
            else if (entry.Type == CreditEntryType.RoleName)
            {
                fontSize = 0.5f;
                textColor = NameColor;
            }

            CreditGameObject co = GetNewCreditGameObject();
            // The GameTitle entry shows the GameLogo reparented under the pooled object, and its
            // height then comes from the logo's renderer bounds.
            if (entry.Type == CreditEntryType.GameTitle)
            {
                co.TextMesh.text = string.Empty;
                co.Sprite = null;
                co.InternalGameObject = GameLogo;
                co.InternalGameObject.transform.parent = co.Transform;

                GameLogo.SetActive(true);
                GameLogo.transform.localPosition = Vector3.zero;
                GameLogo.transform.localScale = Vector3.one;
                co.Transform.localScale = Vector3.one;
            }
            else
            {
                co.TextMesh.text = entry.Text;
                co.TextMesh.maxChars = entry.Text.Length;
                co.TextMesh.color = textColor;
                co.TextMesh.AddWaving = wavy;
                co.Sprite = null;
                co.InternalGameObject = null;

                co.Transform.localScale = new Vector3(fontSize, fontSize, 1f);
            }
            co.TextMesh.Commit();

            // The first entry starts just below local y 0, with its top edge at 0.
            co.Transform.localPosition = new Vector3(0, -co.GetHalfHeight(), -10f);
            if (lastCreditGameObject != null)
            {
                // Stacks the entry directly under the previous one, whose position has moved since
                // it spawned. Example: previous at y -100 with half-height 20 and a new
                // half-height of 10 gives -130, then -180 after the 50-unit gap. The gap is
                // skipped after a RoleTitle, so a title stays against its names. i is at least 1
                // here, because lastCreditGameObject is set only after the first entry.
                co.Transform.localPosition = lastCreditGameObject.Transform.localPosition - new Vector3(0, lastCreditGameObject.GetHalfHeight() + co.GetHalfHeight(), 0);

                if (_generic[i - 1].Type != CreditEntryType.RoleTitle)
                {
                    co.Transform.localPosition -= new Vector3(0, 50f, 0);
                }
            }

            _activeGameObjects.Enqueue(co);
            lastCreditGameObject = co;

            // The next entry is not spawned until this one's bottom edge reaches local y 0, so
            // fast-forwarding also speeds up spawning.
            while (co.Transform.localPosition.y < co.GetHalfHeight())
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Queue.Dequeue throws on an empty queue, so callers check Count first. The recycled object is
    /// hidden and added to the pool.
    /// </summary>
    public void RecycleOldestCreditGameObject()
    {
        CreditGameObject cgo = _activeGameObjects.Dequeue();
        cgo.GameObject.SetActive(false);
        if (cgo.InternalGameObject != null)
        {
            // The logo stays parented to the pooled object after recycling, only deactivated,
            // until a later GameTitle entry reparents it.
            cgo.InternalGameObject.SetActive(false);
        }
        _creditGameObjectPool.Add(cgo);
    }

    /// <summary>
    /// Reuses the last pooled object, or builds a new one: a tk2d text mesh with an AutoTextResizer
    /// 800 wide and of unbounded height, anchored at its centre and parented on this object's
    /// layer. The centre anchor is what lets positions be offset by half-heights.
    /// </summary>
    private CreditGameObject GetNewCreditGameObject()
    {
        CreditGameObject cgo = null;

        // Try to retrieve from the pool of already made gameobjects
        if (_creditGameObjectPool.Count > 0)
        {
            int index = _creditGameObjectPool.Count - 1;
            cgo = _creditGameObjectPool[index];
            cgo.GameObject.SetActive(true);
            _creditGameObjectPool.RemoveAt(index);
        }
        else
        {
            // Creates a new one if need be
            cgo = new CreditGameObject();
            cgo.GameObject = new GameObject("Credits Text");
            cgo.TextMesh = cgo.GameObject.AddComponent<tk2dTextMesh>();
            cgo.Resizer = cgo.GameObject.AddComponent<AutoTextResizer>();
            cgo.Resizer.Width = 800;
            cgo.Resizer.Height = int.MaxValue;
            cgo.TextMesh.font = Font;
            cgo.TextMesh.anchor = TextAnchor.MiddleCenter;

            cgo.Transform = cgo.GameObject.transform;
            cgo.Transform.parent = transform;

            cgo.Renderer = cgo.GameObject.GetComponent<Renderer>();
            cgo.GameObject.layer = this.gameObject.layer;
        }

        return cgo;
    }

    /// <summary>
    /// GetHeight and GetHalfHeight take bounds from the first one set among InternalGameObject (its
    /// renderers), Sprite, and the text's own Renderer.
    /// </summary>
    private class CreditGameObject
    {
        public Transform Transform { get; set; }
        public GameObject GameObject { get; set; }
        public tk2dTextMesh TextMesh { get; set; }
        public Renderer Renderer { get; set; }
        public tk2dBaseSprite Sprite { get; set; }
        public GameObject InternalGameObject { get; set; }
        public AutoTextResizer Resizer { get; set; }

        public float GetHeight()
        {
            if (InternalGameObject != null)
            {
                Bounds bounds = BoundsHelper.GetRendererBoundsInChildren(this.Transform, InternalGameObject.transform);
                return bounds.size.y;
            }

            if (Sprite != null)
            {
                Bounds bounds = Sprite.GetBounds();
                return bounds.size.y;
            }

            return Renderer.bounds.size.y;
        }

        public float GetHalfHeight()
        {
            if (InternalGameObject != null)
            {
                Bounds bounds = BoundsHelper.GetRendererBoundsInChildren(Transform, InternalGameObject.transform);
                return bounds.extents.y;
            }

            if (Sprite != null)
            {
                Bounds bounds = Sprite.GetBounds();
                return bounds.extents.y;
            }

            return Renderer.bounds.extents.y;
        }
    }

    private class CreditEntry
    {
        public CreditEntryType Type { get; set; }
        public string Text { get; set; }
    }

    private enum CreditEntryType
    {
        GameTitle,
        Header,
        PartTitle,
        RoleTitle,
        RoleName,
        Bar
    }
}
