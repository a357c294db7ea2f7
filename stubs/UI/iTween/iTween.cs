// Stand-in for iTween: MoveTo/ScaleTo/ValueTo run by a component on the target over the engine's frames; callbacks sent by method name.
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private enum Kind
    {
        Move,
        Scale,
        Value
    }

    private Kind m_kind;
    private Hashtable m_args;
    private float m_time = 1f;
    private float m_delay;
    private float m_elapsed;
    private Ease m_ease = Ease.OutExpo;
    private bool m_started;
    private bool m_stopped;
    private object m_from;
    private object m_to;

    /// <summary>Pairs of key and value into a Hashtable of tween arguments.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, args);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, args);
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Value, args);
    }

    /// <summary>Stops every tween on the target (no completion callback).</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Halt();
        }
    }

    private static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        if (kind != Kind.Value)
        {
            // a new move or scale replaces the running one of the same kind; value tweens stack
            foreach (iTween running in target.GetComponents<iTween>())
            {
                if (running.m_kind == kind)
                {
                    running.Halt();
                }
            }
        }
        var tween = target.AddComponent<iTween>();
        tween.m_kind = kind;
        tween.m_args = args;
        // Of the timing keys only time, delay and easetype are read, so iTween keys such as speed
        // and looptype have no effect in this stub.
        if (args.ContainsKey("time"))
        {
            tween.m_time = Convert.ToSingle(args["time"]);
        }
        if (args.ContainsKey("delay"))
        {
            tween.m_delay = Convert.ToSingle(args["delay"]);
        }
        if (args.ContainsKey("easetype"))
        {
            tween.m_ease = ParseEase(Convert.ToString(args["easetype"]));
        }
    }

    /// <summary>"easeOutQuad", "linear"... to the matching ease; unknown names run linear.</summary>
    private static Ease ParseEase(string name)
    {
        if (name.StartsWith("ease", StringComparison.OrdinalIgnoreCase))
        {
            name = name.Substring(4);
        }
        Ease ease;
        // iTween's spring and punch have no match and run linear, as do the eases that
        // Tween.Evaluate gives no formula.
        return Enum.TryParse(name, true, out ease) ? ease : Ease.Linear;
    }

    private void Halt()
    {
        m_stopped = true;
        enabled = false;
        Destroy(this);
    }

    private void Update()
    {
        if (m_stopped || m_args == null)
        {
            return;
        }
        float deltaTime = Time.deltaTime;
        if (!m_started)
        {
            m_delay -= deltaTime;
            if (m_delay > 0f)
            {
                return;
            }
            deltaTime = -m_delay;
            m_started = true;
            Begin();
            Callback("onstart", null);
            if (m_stopped)
            {
                return;
            }
        }
        m_elapsed += deltaTime;
        bool done = m_elapsed >= m_time;
        Apply(done ? 1f : Tween.Evaluate(m_ease, m_elapsed / m_time));
        if (done && !m_stopped)
        {
            m_stopped = true;
            // iTween passes the oncompleteparams value to this call, whereas this stub sends no
            // parameter to any start or complete callback.
            Callback("oncomplete", null);
            Destroy(this);
        }
    }

    /// <summary>Reads the start and end values when the tween starts (after its delay).</summary>
    private void Begin()
    {
        bool local = m_args.ContainsKey("islocal") && (bool)m_args["islocal"];
        switch (m_kind)
        {
            case Kind.Move:
                m_from = local ? transform.localPosition : transform.position;
                object position = m_args["position"];
                // iTween's separate x, y and z keys are not read here, so a move without a
                // position key leaves the object where it is.
                m_to = position is Transform t ? (local ? t.localPosition : t.position) : position ?? m_from;
                break;
            case Kind.Scale:
                m_from = transform.localScale;
                object scale = m_args["scale"];
                m_to = scale is Transform s ? s.localScale : scale ?? m_from;
                break;
            default:
                m_from = m_args["from"];
                m_to = m_args["to"];
                break;
        }
    }

    private void Apply(float f)
    {
        switch (m_kind)
        {
            case Kind.Move:
                Vector3 position = Vector3.LerpUnclamped((Vector3)m_from, (Vector3)m_to, f);
                if (m_args.ContainsKey("islocal") && (bool)m_args["islocal"])
                {
                    transform.localPosition = position;
                }
                else
                {
                    transform.position = position;
                }
                break;
            case Kind.Scale:
                transform.localScale = Vector3.LerpUnclamped((Vector3)m_from, (Vector3)m_to, f);
                break;
            default:
                Callback("onupdate", ValueAt(f));
                break;
        }
    }

    /// <summary>The value between from and to, of from's type (int values stay ints).</summary>
    private object ValueAt(float f)
    {
        if (m_from is Vector3 v3)
        {
            return Vector3.LerpUnclamped(v3, (Vector3)m_to, f);
        }
        if (m_from is Vector2 v2)
        {
            Vector2 to = (Vector2)m_to;
            return new Vector2(v2.x + (to.x - v2.x) * f, v2.y + (to.y - v2.y) * f);
        }
        if (m_from is Color c)
        {
            return Color.LerpUnclamped(c, (Color)m_to, f);
        }
        float from = Convert.ToSingle(m_from);
        float value = from + (Convert.ToSingle(m_to) - from) * f;
        if (m_from is int)
        {
            return Mathf.RoundToInt(value);
        }
        return value;
    }

    /// <summary>Sends the method named under the key to its "...target" object, or to this one.</summary>
    private void Callback(string key, object value)
    {
        string method = m_args[key] as string;
        if (string.IsNullOrEmpty(method))
        {
            return;
        }
        GameObject target = m_args[key + "target"] as GameObject;
        if (target == null)
        {
            target = gameObject;
        }
        target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }
}
