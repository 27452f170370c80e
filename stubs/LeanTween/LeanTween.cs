// Stand-in for the LeanTween tweening library: linear value and CanvasGroup alpha tweens with delay and completion callback, run on the frame loop (plain, for running the game's scripts without LeanTween).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    private static readonly List<LTDescr> s_tweens = new List<LTDescr>();

    /// <summary>
    /// Calls onUpdate each frame with a value going linearly from 'from' to 'to' over 'time'
    /// seconds; the tween ends if the GameObject is destroyed.
    /// </summary>
    public static LTDescr value(GameObject gameObject, Action<float> onUpdate, float from, float to, float time)
    {
        return Add(new LTDescr(gameObject, () => from, to, time, onUpdate));
    }

    /// <summary>
    /// Fades the group's alpha from its value when the tween starts (after any delay) to 'to'.
    /// </summary>
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Add(new LTDescr(canvasGroup.gameObject, () => canvasGroup.alpha, to, time, v => canvasGroup.alpha = v));
    }

    private static LTDescr Add(LTDescr d)
    {
        s_tweens.Add(d);
        return d;
    }

    internal static void Update(float deltaTime)
    {
        foreach (LTDescr d in s_tweens.ToArray())
        {
            if (!d.Advance(deltaTime))
            {
                s_tweens.Remove(d);
            }
        }
    }

    internal static void Clear()
    {
        s_tweens.Clear();
    }
}

public class LTDescr
{
    private readonly GameObject m_target;
    private readonly Func<float> m_from;
    private readonly float m_to;
    private readonly float m_time;
    private readonly Action<float> m_onUpdate;
    private Action m_onComplete;
    private float m_delay;
    private double m_elapsed;
    private bool m_started;
    private float m_start;

    internal LTDescr(GameObject target, Func<float> from, float to, float time, Action<float> onUpdate)
    {
        m_target = target;
        m_from = from;
        m_to = to;
        m_time = time;
        m_onUpdate = onUpdate;
    }

    public LTDescr setDelay(float delay)
    {
        m_delay = delay;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        m_onComplete = onComplete;
        return this;
    }

    /// <summary>
    /// Returns false once finished.
    /// </summary>
    internal bool Advance(float deltaTime)
    {
        if (!m_target)
        {
            return false;
        }
        m_elapsed += deltaTime;
        if (m_elapsed < m_delay)
        {
            return true;
        }
        if (!m_started)
        {
            m_started = true;
            m_start = m_from();
        }
        float t = m_time > 0 ? Mathf.Clamp01((float)((m_elapsed - m_delay) / m_time)) : 1f;
        m_onUpdate(m_start + (m_to - m_start) * t);
        if (t < 1f)
        {
            return true;
        }
        m_onComplete?.Invoke();
        return false;
    }
}
