/*
 * Builds a debug menu at start-up from the DebugSection components under this object. Each section
 * gets a header, and each public field tagged with a debug attribute gets a slider, button or
 * label under that header. Widgets are stacked downward from GeneratedMenu's position by
 * subtracting each item's height plus a gap. Every widget stores the field and section it edits,
 * and it gets the section's OnValueChanged as its change callback; that callback is how sections
 * react to input. Awake publishes the instance so that sections can reach GeneratedMenu.
 */
using UnityEngine;
using System.Reflection;

public class DebugMenu : MonoBehaviour 
{
    public Transform GeneratedMenu;
    public GameObject HeaderObject;
    public GameObject FieldSlider;
    public GameObject FieldButton;
    public GameObject FieldLabel;

    /// <summary>
    /// Extra vertical gap added after each section's last widget, before the next header. Because
    /// it is static, every menu shares it and it is not serialized per instance.
    /// </summary>
    public static float sPreHeaderSpacing = 10.0f;

    DebugSection[] _sections;

    /// <summary>
    /// Set in Awake, so it is ready before any Start runs; a second DebugMenu would replace it.
    /// </summary>
    public static DebugMenu Instance;
    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start () 
    {

        DontDestroyOnLoad(this);
        // Passing true also collects sections on inactive children. The returned order sets the
        // order of the headers in the menu.
        _sections = GetComponentsInChildren<DebugSection>( true );

        // currHeight is a world-space y that moves down as items are placed. Example: starting at
        // y 0, a header of height 30 moves it to -35, a slider of height 20 moves it to -60, and
        // the section spacing moves it to -70.
        float currHeight = GeneratedMenu.transform.position.y;
        DebugFieldHeader prevHeader = null;
        foreach( DebugSection section in _sections )
        {
            // Headers sit 10 units lower on z than the fields. Setting the parent afterwards keeps
            // this world position.
            GameObject headerGO =  Instantiate(HeaderObject, new Vector3(GeneratedMenu.position.x, currHeight, GeneratedMenu.position.z-10.0f), Quaternion.identity) as GameObject;
            headerGO.SetActive(true);
            headerGO.transform.parent = GeneratedMenu;
            DebugFieldHeader header = headerGO.GetComponent<DebugFieldHeader>();
            // Links each header to the one before it, forming a chain in build order; the first
            // header gets null.
            header.PreviousHeader = prevHeader;
            header.LabelName.text = section.SectionName;
            currHeight -= (header.Height + 5);
            // GetFields with no flags returns public fields only, including inherited ones such as
            // SectionName. Fields without a debug attribute add nothing.
            FieldInfo[] infos = section.GetType().GetFields();
            foreach( FieldInfo info in infos )//All public fields. In our case, all debug entries.
            {
                // A field with several debug attributes gets one widget for each attribute that
                // matches.
                object[] attrib = info.GetCustomAttributes( true );
                foreach( object o in attrib )
                {
                    if( o is DebugFloatAttribute ) 
                    {
                        // A type mismatch skips only this attribute, because continue acts on the
                        // attribute loop. No widget is made, and the field's other attributes are
                        // still checked.
                        if( info.FieldType != typeof(float) )
                            continue;
                        DebugFloatAttribute fOp = o as DebugFloatAttribute;
                        GameObject fieldGO = Instantiate(FieldSlider, new Vector3(GeneratedMenu.position.x, currHeight, GeneratedMenu.position.z), Quaternion.identity) as GameObject;
                        fieldGO.SetActive(true);
                        fieldGO.transform.parent = header.FieldsParent.transform;
                        DebugFieldSlider field = fieldGO.GetComponent<DebugFieldSlider>();
                        field.FieldInfo = info;
                        field.FieldInstance = section;
                        field.MinValue = fOp.Min;
                        field.MaxValue = fOp.Max;
                        // Float and int fields share the slider prefab; RoundValueToInt is what
                        // tells them apart.
                        field.RoundValueToInt = false;
                        field.OnChangedCallback = section.OnValueChanged;
                        currHeight -= (field.Height + 5.0f);
                    }
                    else if( o is DebugIntAttribute ) 
                    {
                        if( info.FieldType != typeof(int) )
                            continue;
                        DebugIntAttribute iOp = o as DebugIntAttribute;
                        GameObject fieldGO = Instantiate(FieldSlider, new Vector3(GeneratedMenu.position.x, currHeight, GeneratedMenu.position.z), Quaternion.identity) as GameObject;
                        fieldGO.SetActive(true);
                        fieldGO.transform.parent = header.FieldsParent.transform;
                        DebugFieldSlider field = fieldGO.GetComponent<DebugFieldSlider>();
                        field.FieldInfo = info;
                        field.FieldInstance = section;
                        field.MinValue = iOp.Min;
                        field.MaxValue = iOp.Max;
                        field.RoundValueToInt = true;
                        field.OnChangedCallback = section.OnValueChanged;
                        currHeight -= (field.Height + 5.0f);
                    }
                    else if( o is DebugBoolAttribute )
                    {
                        if( info.FieldType != typeof(bool) )
                            continue;
                        GameObject fieldGO = Instantiate(FieldSlider, new Vector3(GeneratedMenu.position.x, currHeight, GeneratedMenu.position.z), Quaternion.identity) as GameObject;
                        fieldGO.SetActive(true);
                        fieldGO.transform.parent = header.FieldsParent.transform;
                        DebugFieldSlider field = fieldGO.GetComponent<DebugFieldSlider>();
                        field.FieldInfo = info;
                        field.FieldInstance = section;
                        // Bools reuse the slider with a 0 to 1 range and integer rounding, which
                        // gives two positions.
                        field.MinValue = 0.0f;
                        field.MaxValue = 1.0f;
                        field.RoundValueToInt = true;
                        field.OnChangedCallback = section.OnValueChanged;
                        currHeight -= (field.Height + 5.0f);
                    }
                    else if( o is DebugActionAttribute )
                    {
                        if( info.FieldType != typeof(System.Action) )
                            continue;
                        GameObject fieldGO = Instantiate(FieldButton, new Vector3(GeneratedMenu.position.x, currHeight, GeneratedMenu.position.z), Quaternion.identity) as GameObject;
                        fieldGO.SetActive(true);
                        fieldGO.transform.parent = header.FieldsParent.transform;
                        DebugFieldButton field = fieldGO.GetComponent<DebugFieldButton>();
                        field.FieldInfo = info;
                        field.FieldInstance = section;
                        // The button takes the delegate stored in the field when the menu is
                        // built. The section also receives OnValueChanged with this field, and
                        // that is where the shown sections act.
                        field.ClickCallBack = info.GetValue(section) as System.Action;
                        field.OnChangedCallback = section.OnValueChanged;
                        currHeight -= (field.Height + 5.0f);
                    }
                    else if( o is DebugStringAttribute )
                    {
                        // Labels have no field type check, so any field with this attribute gets
                        // one.
                        GameObject fieldGO = Instantiate(FieldLabel, new Vector3(GeneratedMenu.position.x, currHeight, GeneratedMenu.position.z), Quaternion.identity) as GameObject;
                        fieldGO.SetActive(true);
                        fieldGO.transform.parent = header.FieldsParent.transform;
                        DebugFieldLabel field = fieldGO.GetComponent<DebugFieldLabel>();
                        field.FieldInfo = info;
                        field.FieldInstance = section;
                        field.OnChangedCallback = section.OnValueChanged;
                        currHeight -= (field.Height + 5.0f);
                    }
                }
            }
            currHeight -= sPreHeaderSpacing;
            prevHeader = header;
        }
    }

    void OnDebugClick()
    {
        // Toggles on activeInHierarchy, not activeSelf. If a parent of GeneratedMenu is inactive,
        // the value reads false and this call sets GeneratedMenu active.
        GeneratedMenu.gameObject.SetActive( !GeneratedMenu.gameObject.activeInHierarchy );
    }
}
