// Stand-in for EasyTouch: the static events the game subscribes, Gesture and SwipeType. host/ hands it
// one touch (start, end, seconds held); it tells a tap, a long tap or a swipe and raises the events
// frame by frame. Positions are screen pixels, y up from the bottom.
using System.Collections.Generic;
using UnityEngine;

public class Gesture
{
    public Vector2 position;
    public EasyTouch.SwipeType swipe;
}

public class EasyTouch : MonoBehaviour
{
    public enum SwipeType { None, Left, Right, Up, Down }
    public delegate void TouchHandler(Gesture gesture);

    public static event TouchHandler On_TouchStart, On_TouchDown, On_TouchUp, On_SimpleTap;
    public static event TouchHandler On_LongTapStart, On_LongTap, On_LongTapEnd;
    public static event TouchHandler On_SwipeStart, On_Swipe, On_SwipeEnd;

    const float LONG_TAP_TIME = 1f;
    const float SWIPE_LENGTH = 20f;

    class TouchData
    {
        public Vector2 start, end;
        public float fHold, fTime;
        public bool bLongTap;
    }
    static readonly Queue<TouchData> touches = new Queue<TouchData>();

    public static void Touch(Vector2 start, Vector2 end, float seconds)
    {
        touches.Enqueue(new TouchData { start = start, end = end, fHold = seconds });
    }

    public static bool Busy { get { return touches.Count > 0; } }

    static void Raise(TouchHandler handler, Vector2 position, SwipeType swipe)
    {
        if (handler != null) handler(new Gesture { position = position, swipe = swipe });
    }

    /// <summary>
    /// A swipe raises its start, move and end events together in one frame, and a short tap raises
    /// down, up and tap in one frame; EasyTouch follows live touch input and raises On_TouchDown
    /// and On_Swipe on each frame the finger stays down or moves.
    /// </summary>
    void Update()
    {
        if (touches.Count == 0) return;
        TouchData t = touches.Peek();
        float dx = t.end.x - t.start.x, dy = t.end.y - t.start.y;
        bool bSwipe = dx * dx + dy * dy >= SWIPE_LENGTH * SWIPE_LENGTH;
        if (t.fTime == 0) Raise(On_TouchStart, t.start, SwipeType.None);
        if (bSwipe)
        {
            SwipeType type = System.Math.Abs(dx) > System.Math.Abs(dy) ? (dx < 0 ? SwipeType.Left : SwipeType.Right) : (dy < 0 ? SwipeType.Down : SwipeType.Up);
            Raise(On_SwipeStart, t.start, SwipeType.None);
            Raise(On_Swipe, t.end, type);
            Raise(On_SwipeEnd, t.end, type);
            Raise(On_TouchUp, t.end, type);
            touches.Dequeue();
            return;
        }
        if (t.fHold < LONG_TAP_TIME)
        {
            Raise(On_TouchDown, t.start, SwipeType.None);
            Raise(On_TouchUp, t.start, SwipeType.None);
            Raise(On_SimpleTap, t.start, SwipeType.None);
            touches.Dequeue();
            return;
        }
        t.fTime += Time.deltaTime;
        if (t.fTime < LONG_TAP_TIME) return;
        if (!t.bLongTap)
        {
            t.bLongTap = true;
            Raise(On_LongTapStart, t.start, SwipeType.None);
        }
        if (t.fTime < t.fHold)
        {
            Raise(On_LongTap, t.start, SwipeType.None);
            return;
        }
        Raise(On_LongTapEnd, t.start, SwipeType.None);
        Raise(On_TouchUp, t.start, SwipeType.None);
        touches.Dequeue();
    }
}
