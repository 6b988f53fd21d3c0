// Stand-in for NGUI (widgets, buttons, scroll views, tweens): the members the game calls. Widgets keep
// what the game sets; host/ prints them and clicks a button by sending it OnClick.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();
    Callback callback;

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        EventDelegate d = new EventDelegate { callback = callback };
        list.Add(d);
        return d;
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray()) d.callback();
    }
}

public class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public int absolute;
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();

    // アンカーは描画しないので何もしない
    public void ResetAnchors() { }
    public void UpdateAnchors() { }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public float alpha = 1;
    public Color color = Color.white;
    public int depth;
    public Vector2 localSize;
}

public class UISprite : UIWidget
{
    public string spriteName = string.Empty;
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UIPanel : UIRect
{
    public Vector4 finalClipRegion;
    public Vector2 GetViewSize() { return new Vector2(finalClipRegion.z, finalClipRegion.w); }
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 1136;
}

public class UIScrollView : MonoBehaviour
{
    /// <summary>
    /// Does nothing here; NGUI's ResetPosition moves the scroll view's content back to its starting
    /// position.
    /// </summary>
    public void ResetPosition() { }
}

public class UIGrid : MonoBehaviour
{
    public float cellWidth, cellHeight;
    public int maxPerLine;
    public UIWidget.Pivot pivot;
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UIProgressBar : MonoBehaviour
{
    public float value = 1;
}

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public string normalSprite = string.Empty;
    bool bButtonEnabled = true;
    public bool isEnabled { get { return enabled && bButtonEnabled; } set { bButtonEnabled = value; } }

    void OnClick()
    {
        if (isEnabled) EventDelegate.Execute(onClick);
    }
}

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();

    void OnPress(bool isPressed) { EventDelegate.Execute(isPressed ? onPress : onRelease); }
}

public class UITweener : MonoBehaviour
{
    public float duration = 0.5f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float fFactor;
    bool bForward = true;

    public void PlayForward() { bForward = true; enabled = true; }
    public void PlayReverse() { bForward = false; enabled = true; }

    /// <summary>
    /// The factor moves linearly and the tween plays once; NGUI's tweeners also apply an animation
    /// curve, a start delay and a play style that can loop or ping-pong.
    /// </summary>
    void Update()
    {
        fFactor += (bForward ? 1 : -1) * Time.deltaTime / duration;
        bool bEnd = fFactor >= 1 || fFactor <= 0;
        fFactor = fFactor > 1 ? 1 : fFactor < 0 ? 0 : fFactor;
        OnUpdate(fFactor);
        if (!bEnd) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    protected virtual void OnUpdate(float factor) { }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;
    protected override void OnUpdate(float f) { transform.localScale = from + (to - from) * f; }
}

public class TweenAlpha : UITweener
{
    public float from = 1, to = 1;
    protected override void OnUpdate(float f) { GetComponent<UIWidget>().alpha = from + (to - from) * f; }
}
