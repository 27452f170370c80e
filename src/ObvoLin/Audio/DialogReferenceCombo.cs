/*
 * A DialogReference that stands for a set of variations and resolves to one of them on each
 * GetReference call: at random, through a shuffle bag, or in list order. Its reported length is
 * that of its longest variation, the longest line it can produce.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ObvoLin.Audio
{
    //Used to have a selection of dialogclips if all you do is just type Play("kermit_combo"); which is required for random speech such as monster gibberish
    [CreateAssetMenu(menuName = "ObvoLin/Audio/DialogReference Combo")]
    public class DialogReferenceCombo : DialogReference
    {
        public enum RandomType
        {
            Random,
            List,
            RandomNoRepeat
        }

        public RandomType Type;
        public DialogReference[] Variations;
        private ShuffleBag<DialogReference> m_bag;

        [NonSerialized] private int m_currentIndex;

        /// <summary>
        /// The bag is rebuilt on load and on inspector changes, so it follows edits to Variations;
        /// only RandomNoRepeat uses it.
        /// </summary>
        private void OnValidate()
        {
            if (Type == RandomType.RandomNoRepeat)
            {
                InitBag();
            }
        }

        void OnEnable()
        {
            if (Type == RandomType.RandomNoRepeat)
            {
                InitBag();
            }
        }

        private void InitBag()
        {
            m_bag = new ShuffleBag<DialogReference>(Variations.Length);
            m_bag.AutoFillBag(Variations);
        }

        /// <summary>
        /// List mode advances before reading, so with three variations successive calls return 1,
        /// 2, 0, 1. m_currentIndex is not serialized and starts at 0 after a load.
        /// </summary>
        public override DialogReference GetReference()
        {
            if (Type == RandomType.Random)
            {
                return Variations[UnityEngine.Random.Range(0, Variations.Length)];
            }
            else if (Type == RandomType.RandomNoRepeat)
            {
                return m_bag.Next();
            }
            else
            {
                m_currentIndex++;
                if (m_currentIndex >= Variations.Length)
                {
                    m_currentIndex = 0;
                }

                return Variations[m_currentIndex];
            }
        }

        public override bool Verify(out float length)
        {
            length = GetLengthForEditor();
            return true;
        }

        /// <summary>
        /// Null entries are skipped. With lengths 1.2, null and 3.4 the result is 3.4, and with no
        /// entries it is 0.
        /// </summary>
        public override float GetLengthForEditor()
        {
            float max = 0;
            for (int i = 0; i < Variations.Length; i++)
            {
                if (null != Variations[i])
                {
                    if (max < Variations[i].DialogLength)
                    {
                        max = Variations[i].DialogLength;
                    }
                }
            }

            return max;
        }
    }
}
