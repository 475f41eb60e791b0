// Stand-in for NGUI, the UI library the menus and HUD are built with: widgets keep their state and
// draw nothing. A click reaches a button as NGUI's OnClick message; sliders and checkboxes tell their
// event receiver when their value changes, and once as they start.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName = "";
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UIPanel : MonoBehaviour { }

public class UIButton : MonoBehaviour
{
    public bool isEnabled = true;
}

public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    // Sends functionName to the target (or to this object), with this object as the argument.
    void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName)) return;
        (target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

public class UISlider : MonoBehaviour
{
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";
    float value = 1f;

    public float sliderValue
    {
        get { return value; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == this.value) return;
            this.value = v;
            Notify();
        }
    }

    void Start() { Notify(); }

    void Notify()
    {
        if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
    }
}

public class UICheckbox : MonoBehaviour
{
    public GameObject eventReceiver;
    public string functionName = "OnActivate";
    bool isCheckedValue = true;

    public bool isChecked
    {
        get { return isCheckedValue; }
        set
        {
            if (value == isCheckedValue) return;
            isCheckedValue = value;
            Notify();
        }
    }

    void Start() { Notify(); }

    void Notify()
    {
        if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            eventReceiver.SendMessage(functionName, isCheckedValue, SendMessageOptions.DontRequireReceiver);
    }
}

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();
    public int manualHeight = 720;

    void Awake() { list.Add(this); }
    void OnDestroy() { list.Remove(this); }
}
