// Stand-in for iTween: MoveTo, RotateTo, FadeTo and the camera fade the game calls. A tween is a
// component on its target that moves only the keys given with Time.deltaTime (linear), ends exactly
// on the target, then sends oncomplete with oncompleteparams to oncompletetarget.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeInOutCubic }

    public static float fCameraFade;   // 0 clear .. 1 white
    static GameObject objCameraFade;

    string sType;
    Hashtable args;
    float fTime, fDelay, fElapsed;
    bool bBegun;
    Vector3 vFrom;
    float fFrom;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move"); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate"); }
    public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, "fade"); }

    /// <summary>
    /// This stub ignores the color and returns a blank 1x1 texture, whereas iTween returns a
    /// texture filled with that color.
    /// </summary>
    public static Texture2D CameraTexture(Color color) { return new Texture2D(1, 1); }
    public static void CameraFadeAdd(Texture2D texture)
    {
        if (objCameraFade == null) objCameraFade = new GameObject("iTween Camera Fade");
        fCameraFade = 0;
    }
    public static void CameraFadeTo(Hashtable args)
    {
        CameraFadeAdd(null);
        Launch(objCameraFade, args, "camerafade");
    }

    static void Launch(GameObject target, Hashtable args, string type)
    {
        iTween t = target.AddComponent<iTween>();
        t.sType = type;
        t.args = args;
        t.fTime = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        t.fDelay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
    }

    bool IsLocal { get { return args.ContainsKey("islocal") && (bool)args["islocal"]; } }

    Vector3 Current
    {
        get { return sType == "move" ? (IsLocal ? transform.localPosition : transform.position) : (IsLocal ? transform.localEulerAngles : transform.eulerAngles); }
        set
        {
            if (sType == "move") { if (IsLocal) transform.localPosition = value; else transform.position = value; }
            else { if (IsLocal) transform.localEulerAngles = value; else transform.eulerAngles = value; }
        }
    }

    float Key(string key, float now) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : now; }

    float Fade
    {
        // This stub fades only a UIWidget's alpha, whereas iTween's FadeTo changes the alpha of
        // the object's renderer materials or GUITexture.
        get { return sType == "camerafade" ? fCameraFade : GetComponent<UIWidget>() != null ? GetComponent<UIWidget>().alpha : 1; }
        set
        {
            if (sType == "camerafade") fCameraFade = value;
            else if (GetComponent<UIWidget>() != null) GetComponent<UIWidget>().alpha = value;
        }
    }

    void Update()
    {
        fElapsed += Time.deltaTime;
        if (fElapsed < fDelay) return;
        if (!bBegun)
        {
            bBegun = true;
            if (sType == "move" || sType == "rotate") vFrom = Current;
            else fFrom = Fade;
        }
        float f = fTime <= 0 ? 1 : Math.Min(1, (fElapsed - fDelay) / fTime);
        if (sType == "move" || sType == "rotate")
        {
            Vector3 to = new Vector3(Key("x", vFrom.x), Key("y", vFrom.y), Key("z", vFrom.z));
            Vector3 d = to - vFrom;
            if (sType == "rotate") d = new Vector3(Delta(d.x), Delta(d.y), Delta(d.z));
            Current = f < 1 ? vFrom + d * f : to;
        }
        else
        {
            float to = Key(sType == "fade" ? "alpha" : "amount", fFrom);
            Fade = fFrom + (to - fFrom) * f;
        }
        if (f < 1) return;
        Destroy(this);
        if (!args.ContainsKey("oncomplete")) return;
        GameObject target = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
        target.SendMessage((string)args["oncomplete"], args["oncompleteparams"]);
    }

    // 一番近い回り方
    static float Delta(float d)
    {
        d %= 360;
        if (d > 180) d -= 360;
        if (d < -180) d += 360;
        return d;
    }
}
