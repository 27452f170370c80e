/*
 * Drives the game's overlay screens by setting CanvasGroup and text alpha, mostly as timed
 * LeanTween fades. The intro fades in its title and then its hint, and the death screen fades in
 * its group and two lines in sequence. The how-to-play panel appears at once and fades out later,
 * while the ending and the closed intro are switched instantly. isReady turns true once the intro
 * title has finished fading in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LanleRex
{
    public class IntroMenu : MonoBehaviour
    {
        public CanvasGroup Group;
        public CanvasGroup EndGroup;
        public CanvasGroup DeadGroup;
        public CanvasGroup HowToPlay;
        public TMP_Text    Title;
        public TMP_Text    Hint;
        public TMP_Text    Dead1;
        public TMP_Text    Dead2;
        public bool        isReady;

        private bool visible = true;

        private void Awake()
        {
            Group.alpha = 1;
        }

        /// <summary>
        /// The title fades in from 2 s to 5 s; only then is isReady set and the hint fades in from
        /// 5 s to 8 s.
        /// </summary>
        public void DoStart()
        {
            LeanTween.value(gameObject, OnTitle, 0.0f, 1f, 3)
                     .setOnComplete(() =>
                     {
                         isReady = true;
                         LeanTween.value(gameObject, OnHint, 0.0f, 1f, 3)
                                  .setOnComplete(() =>
                                  {
                                  });
                     })
                     .setDelay(2);
        }

        private void OnTitle(float v)
        {
            // Color is a value type, so it is copied, changed and assigned back to take effect.
            var c = Title.color;
            c.a         = v;
            Title.color = c;
        }

        private void OnHint(float v)
        {
            var c = Hint.color;
            c.a       = v;
            Hint.color = c;
        }

        /// <summary>
        /// The visible flag makes repeat calls do nothing after the first hide.
        /// </summary>
        public void Close()
        {
            if(!visible)
                return;

            Group.alpha = 0;
            visible     = false;
        }

        public void DoEnding()
        {
            EndGroup.alpha = 1;
        }

        /// <summary>
        /// The group fades in over the first 2 s while the first line waits, then the first line
        /// fades from 2 s to 5 s and the second from 5 s to 8 s.
        /// </summary>
        public void DoDead()
        {
            LeanTween.alphaCanvas(DeadGroup, 1.0f, 2.0f);
            LeanTween.value(gameObject, OnDead1, 0.0f, 1f, 3)
                     .setOnComplete(() =>
                     {
                         LeanTween.value(gameObject, OnDead2, 0.0f, 1f, 3);
                     })
                     .setDelay(2);
        }

        private void OnDead1(float v)
        {
            var c = Dead1.color;
            c.a        = v;
            Dead1.color = c;
        }

        private void OnDead2(float v)
        {
            var c = Dead2.color;
            c.a        = v;
            Dead2.color = c;
        }

        /// <summary>
        /// Shows the panel at once, keeps it for 20 s, then fades it out over 2 s.
        /// </summary>
        public void DoHowToPlay()
        {
            HowToPlay.alpha = 1;
            LeanTween.alphaCanvas(HowToPlay, 0.0f, 2.0f)
                     .setDelay(20.0f);
        }
    }
}
