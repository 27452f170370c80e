/*
 * Contract for a value a coroutine tween animates, exposing its duration, time-scale choice and a
 * target validity check.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.MyCoroutineTween
{
    /// <summary>
    /// Tween control method.
    /// </summary>
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }
        float duration { get; }

        bool ValidTarget();
    }
}
