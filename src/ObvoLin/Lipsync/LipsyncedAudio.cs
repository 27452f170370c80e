/*
 * Holds four frame-based timelines for one voice clip: lip shapes, expressions, eye looks and
 * gestures, each a list kept sorted by Frame. Times in seconds become frames through
 * FramesPerSecond, rounded down. The edit methods add, remove or re-sort entries, and they return
 * the existing entry when a frame is already taken. The playback methods search forward from a
 * cursor index, and each cursor restarts when time moves backwards. Lip keys last until the next
 * key, while the other tracks also use each entry's Length.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace ObvoLin.Lipsync {
    public class LipsyncedAudio : ScriptableObject {
        public List<TimeStampLips> LipList = new List<TimeStampLips>();
        public List<TimeStampExpression> ExpressionList = new List<TimeStampExpression>();
        public List<TimeStampEyeDart> EyeDartList = new List<TimeStampEyeDart>();
        public List<TimeStampGesture> GestureList = new List<TimeStampGesture>();
        /// <summary>
        /// All Frame values in the lists are counted at this rate, so changing it shifts the time
        /// each stored Frame maps to.
        /// </summary>
        public int FramesPerSecond = 30;
        public bool HoldLips = false;
        public bool HoldExpression = false;
        public string Transcript;

        /// <summary>
        /// Rounds down, so 1.25 s at 30 fps is 37.5 and gives frame 37. A negative time gives a
        /// negative frame.
        /// </summary>
        public int SecondsToFrame(float seconds) {
            return Mathf.FloorToInt(seconds * FramesPerSecond);
        }

        /// <summary>
        /// Gives the last frame index that fits in a clip: 2.0 s at 30 fps rounds down to 60 and
        /// gives 59. A clip shorter than one frame gives 0 rather than -1.
        /// </summary>
        public int MaxFrames(float clipLength) {
            return Mathf.Max(0, RoundSecondsToFrame(clipLength, true) - 1);
        }

        /// <summary>
        /// Mathf.RoundToInt rounds a half to the even integer, so 37.5 becomes 38 but 36.5 becomes
        /// 36.
        /// </summary>
        public int RoundSecondsToFrame(float seconds, bool roundDown = false) {
            if (roundDown) return Mathf.FloorToInt(seconds * FramesPerSecond);
            else return Mathf.RoundToInt(seconds * FramesPerSecond);
        }

        /// <summary>
        /// Playback cursors hold the list index last handed out by the Get accessors, and the next
        /// forward search starts from there. OnStartLipsync sets the first three. A value of -1
        /// makes the next search start at index 0.
        /// </summary>
        private int m_lastLipIndex;
        private int m_lastExpIndex;
        private int m_lastEyeDartIndex;
        private int m_lastGestureIndex;
        /// <summary>
        /// Call this before playback so cursors left from a previous run are not reused. Passing an
        /// index starts the searches there instead. The gesture cursor is left as it is.
        /// </summary>
        public void OnStartLipsync(int entry = -1) {
            m_lastLipIndex = entry;
            m_lastExpIndex = entry;
            m_lastEyeDartIndex = entry;
        }
        #region Lips
        /// <summary>
        /// If a key already sits on this frame, that key is returned unchanged and lips is ignored.
        /// Otherwise a new key is added and the list is re-sorted to keep frame order.
        /// </summary>
        public TimeStampLips AddLips(int frame, byte lips) {
            int index;
            TimeStampLips st;
            if (IsLipTimeOverlaping(out index, frame)) {
                st = LipList[index];
            } else {
                st = new TimeStampLips();
                st.LipID = lips;
                st.Frame = frame;
                LipList.Add(st);
                sortLipList();
            }
            SaveAsset();
            return st;
        }

        /// <summary>
        /// Matches the exact frame only. Returns the first key at that frame, or false with index
        /// -1.
        /// </summary>
        public bool IsLipTimeOverlaping(out int index, int frame) {
            for (int i = 0; i < LipList.Count; i++) {
                if (LipList[i].Frame == frame) {
                    index = i;
                    return true;
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// Searches from prev for the key whose range [Frame, next key's Frame) holds frame; the
        /// last key's range has no end. With keys at 0, 10 and 20, frame 15 gives 1 and frame 25
        /// gives 2. If frame lies before every key searched, prev is returned, and a prev of -1 has
        /// already become 0, so the result is never -1.
        /// </summary>
        private int GetCurrentLipIndex(int frame, int prev) {
            if (prev == -1) prev = 0;
            for (int i = prev; i < LipList.Count; i++) {
                if (i < LipList.Count - 1) {
                    if (frame >= LipList[i].Frame && frame < LipList[i + 1].Frame) {
                        return i;
                    }
                } else if (frame >= LipList[i].Frame) {
                    return i;
                }
            }
            return prev;
        }

        /// <summary>
        /// Reports whether the key for this time differs from the cursor, without moving the
        /// cursor; the caller moves it by calling GetLipsByte. After OnStartLipsync() the cursor is
        /// -1, so the first call returns true, and after GetLipsByte a second call at the same
        /// frame returns false. An empty list returns false with index 0.
        /// </summary>
        public bool ShouldUpdateLips(float time, out int index) {
            if (LipList.Count == 0) {
                index = 0;
                return false;
            }

            int frame = SecondsToFrame(time);
            var oldIndex = m_lastLipIndex;
            // A cursor past the end of the list, or on a key later than frame because time went
            // backwards, is dropped so the search restarts at index 0.
            if (m_lastLipIndex >= 0) {
                if (m_lastLipIndex > LipList.Count - 1 || LipList[m_lastLipIndex].Frame > frame) {
                    m_lastLipIndex = -1;
                }
            }

            var newIndex = GetCurrentLipIndex(frame, m_lastLipIndex);
            index = newIndex;
            return newIndex != oldIndex;
        }

        /// <summary>
        /// Runs the same test with a cursor supplied by the caller and leaves this asset's cursor
        /// untouched, so the caller keeps its own position.
        /// </summary>
        public bool ShouldUpdateLips(float time, int current, out int index) {
            if (LipList.Count == 0) {
                index = 0;
                return false;
            }

            int frame = SecondsToFrame(time);
            var oldIndex = current;
            if (current >= 0) {
                if (current > LipList.Count - 1 || LipList[current].Frame > frame) {
                    current = -1;
                }
            }

            var newIndex = GetCurrentLipIndex(frame, current);
            index = newIndex;
            return newIndex != oldIndex;
        }

        /// <summary>
        /// Also stores index as the lip cursor that ShouldUpdateLips reads. An index out of range
        /// throws.
        /// </summary>
        public byte GetLipsByte(int index) {
            m_lastLipIndex = index;
            return LipList[index].LipID;
        }

        /// <summary>
        /// Returns the key with the latest frame, since the list is sorted. Returns 255 when there
        /// are no keys.
        /// </summary>
        public byte GetLastLipsByte() {
            if (LipList != null && LipList.Count > 0) {
                return LipList[LipList.Count - 1].LipID;
            }

            return 255;
        }

        /// <summary>
        /// Returns null for the last key or beyond. An i of -1 returns the first key.
        /// </summary>
        public TimeStampLips GetNextLips(int i) {
            if (i < LipList.Count - 1) {
                return LipList[i + 1];
            }

            return null;
        }

        public void RemoveLips(int index){
            LipList.RemoveAt(index);
            sortLipList();
            SaveAsset();
        }

        /// <summary>
        /// Call this after changing st.Frame to restore frame order. Returns the key's new index,
        /// or -1 if st is not in the list.
        /// </summary>
        public int SortAndUpdateLipIndex(TimeStampLips st) {
            sortLipList();
            return LipList.IndexOf(st);
        }

        /// <summary>
        /// Orders by Frame, ascending. List.Sort is not stable, so two keys on the same frame may
        /// swap places.
        /// </summary>
        class LipOrdering : IComparer<TimeStampLips> {
            int IComparer<TimeStampLips>.Compare(TimeStampLips x, TimeStampLips y) {
                return (x.Frame.CompareTo(y.Frame));
            }
        }

        private void sortLipList() {
            LipOrdering lo = new LipOrdering();
            LipList.Sort(lo);
        }

        public void SaveAsset() {
        }
        #endregion

        #region Expressions
        /// <summary>
        /// Checks the one-frame span [frame, frame+1] against the span of every entry. With an
        /// entry at Frame 10 and Length 5, which covers 10 to 15, adding at 15 or at 9 collides and
        /// returns that entry unchanged, ignoring exp, pupilSize and mix. A new entry gets Length 0
        /// from its class default.
        /// </summary>
        public TimeStampExpression AddExpression(int frame, int exp, float pupilSize, float mix) {
            int idx;
            TimeStampExpression st;
            if (IsExpressionTimeOverlaping(out idx, -1, frame, 1)) {
                st = ExpressionList[idx];
            }
            else {
                st = new TimeStampExpression();
                st.ExpressionID = exp;
                st.Frame = frame;
                st.PupilSize = pupilSize;
                st.MixDuration = mix;
                ExpressionList.Add(st);
                sortExpressionList();
            }
            SaveAsset();
            return st;
        }

        /// <summary>
        /// Spans are treated as closed [Frame, Frame+Length] on both sides, so spans that only
        /// touch count as overlapping. ignoreIndex is an index into the list, skipped so an entry
        /// does not clash with itself. Pass -1 to check every entry.
        /// </summary>
        public bool IsExpressionTimeOverlaping(out int index, int ignoreIndex, int frame, int length) {
            int endFrame = frame + length;
            for (int i = 0; i < ExpressionList.Count; i++) {
                if (ignoreIndex >= 0) {
                    if (ignoreIndex == i) continue;
                }

                int start = ExpressionList[i].Frame;
                int end = ExpressionList[i].Frame + ExpressionList[i].Length;
                // The four tests ask whether the new start, the new end, the existing start or the
                // existing end lies inside the other span. For example, frame 3 with length 1
                // against an entry at 4 with Length 0 matches the second test, because 4 lies
                // within 4 to 4.
                if ((frame >= start && frame <= end) || (endFrame >= start && endFrame <= end) || (start >= frame && start <= endFrame) || (end >= frame && end <= endFrame)) {
                    index = i;
                    return true;
                }
            }

            index = -1;
            return false;
        }

        /// <summary>
        /// Works like ShouldUpdateLips with a cursor held by the caller. It also returns false
        /// while the time is before the first entry, when index comes back as -1.
        /// </summary>
        public bool ShouldUpdateExpression(float time, int current, out int index) {
            if (ExpressionList.Count == 0) {
                index = 0;
                return false;
            }

            int frame = SecondsToFrame(time);
            int oldIndex = current;
            if (current >= 0) {
                if (current > ExpressionList.Count - 1 || ExpressionList[current].Frame > frame) {
                    current = -1;
                }
            }
            int newIndex = GetCurrentExpressionIndex(frame, current);
            index = newIndex;
            return newIndex != oldIndex && newIndex >= 0;
        }

        /// <summary>
        /// Returns the last entry at or before frame, and stops early at an entry whose [Frame,
        /// Frame+Length) holds frame. An entry stays current after its Length ends until the next
        /// one starts. With entries at 0 and 10, each of Length 5, frame 7 gives 0 and frame 12
        /// gives 1. Before the first entry the original prev is returned, which is -1 after a
        /// reset.
        /// </summary>
        private int GetCurrentExpressionIndex(int frame, int prev) {
            int current = prev;
            if (prev == -1) prev = 0;
            for (int i = prev; i < ExpressionList.Count; i++) {
                if (frame < ExpressionList[i].Frame) break;
                if (frame < (ExpressionList[i].Frame + ExpressionList[i].Length)) {
                    current = i;
                    break;
                }

                current = i;
            }

            return current;
        }

        /// <summary>
        /// Stores index as the cursor that GetExpressionStamp starts from; GetPupilSize does not
        /// store it.
        /// </summary>
        public int GetExpressionID(int index) {
            m_lastExpIndex = index;
            return ExpressionList[index].ExpressionID;
        }
        
        public TimeStampExpression GetExpression(int index) {
            m_lastExpIndex = index;
            return ExpressionList[index];
        }
        
        public float GetPupilSize(int index) {
            return ExpressionList[index].PupilSize;
        }

        public TimeStampExpression GetLastExpression() {
            if (ExpressionList != null && ExpressionList.Count > 0) {
                return ExpressionList[ExpressionList.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Returns 1 when the list is empty, which matches the default PupilSize of a new entry.
        /// </summary>
        public float GetLastPupil() {
            if (ExpressionList != null && ExpressionList.Count > 0) {
                return ExpressionList[ExpressionList.Count - 1].PupilSize;
            }

            return 1;
        }

        /// <summary>
        /// Finds the entry whose range [Frame, next entry's Frame) holds the time, ignoring Length,
        /// and moves the cursor to it. An invalid cursor, or one ahead of the time, restarts the
        /// search at 0. Null means the list is empty or the time is before the first entry.
        /// </summary>
        public TimeStampExpression GetExpressionStamp(float time) {
            int frame = SecondsToFrame(time);
            if (m_lastExpIndex < 0 || m_lastExpIndex > ExpressionList.Count-1 || ExpressionList[m_lastExpIndex].Frame > frame) {
                m_lastExpIndex = 0;
            }
            for (int i = m_lastExpIndex; i < ExpressionList.Count; i++) {
                if (i < ExpressionList.Count - 1) {
                    if (frame >= ExpressionList[i].Frame && frame < ExpressionList[i + 1].Frame) {
                        m_lastExpIndex = i;
                        return ExpressionList[i];
                    }
                } else {
                    if (frame >= ExpressionList[i].Frame) {
                        m_lastExpIndex = i;
                        return ExpressionList[i];
                    }
                }
            }

            return null;
        }

        public TimeStampExpression GetNextExpression(int i) {
            if (i < ExpressionList.Count - 1) {
                return ExpressionList[i + 1];
            }
            
            return null;
        }

        public void RemoveExpression(int index) {
            ExpressionList.RemoveAt(index);
            sortExpressionList();
            SaveAsset();
        }

        public int SortAndUpdateExpressionIndex(TimeStampExpression st) {
            sortExpressionList();
            return ExpressionList.IndexOf(st);
        }

        class ExpressionOrdering : IComparer<TimeStampExpression> {
            int IComparer<TimeStampExpression>.Compare(TimeStampExpression x, TimeStampExpression y) {
                return (x.Frame.CompareTo(y.Frame));
            }
        }

        private void sortExpressionList() {
            ExpressionOrdering eo = new ExpressionOrdering();
            ExpressionList.Sort(eo);
        }
        #endregion

        #region EyeDarts
        /// <summary>
        /// Uses the same collision rule as AddExpression: a one-frame span touching an existing
        /// look returns that look. A new entry is a Dart look with a zero Direction and Length 0.
        /// </summary>
        public TimeStampEyeDart AddEyeDart(int frame) {
            int index;
            TimeStampEyeDart st;
            if (IsEyeDartTimeOverlaping(out index, -1, frame, 1)) {
                st = EyeDartList[index];
            } else {
                st = new TimeStampEyeDart();
                st.Type = LookType.Dart;
                st.Frame = frame;
                EyeDartList.Add(st);
                sortEyeDartList();
            }
            SaveAsset();
            return st;
        }

        public bool IsEyeDartTimeOverlaping(out int index, int ignoreIndex, int frame, int length) {
            int endFrame = frame + length;
            for (int i = 0; i < EyeDartList.Count; i++) {
                if (ignoreIndex >= 0) {
                    if (ignoreIndex == i) continue;
                }

                int start = EyeDartList[i].Frame;
                int end = EyeDartList[i].Frame + EyeDartList[i].Length;
                if ((frame >= start && frame <= end) || (endFrame >= start && endFrame <= end) || (start >= frame && start <= endFrame) || (end >= frame && end <= endFrame)) {
                    index = i;
                    return true;
                }
            }

            index = -1;
            return false;
        }

        /// <summary>
        /// Follows the same contract as ShouldUpdateExpression, applied to eye looks.
        /// </summary>
        public bool ShouldUpdateEyeDart(float time, int current, out int index) {
            if (EyeDartList.Count == 0) {
                index = 0;
                return false;
            }

            int frame = SecondsToFrame(time);
            int oldIndex = current;
            if (current >= 0) {
                if (current > EyeDartList.Count - 1 || EyeDartList[current].Frame > frame) {
                    current = -1;
                }
            }
            int newIndex = GetCurrentEyeDartIndex(frame, current);
            index = newIndex;
            return newIndex != oldIndex && newIndex >= 0;
        }

        private int GetCurrentEyeDartIndex(int frame, int prev) {
            int current = prev;
            if (prev == -1) prev = 0;
            for (int i = prev; i < EyeDartList.Count; i++) {
                if (frame < EyeDartList[i].Frame) break;
                if (frame < (EyeDartList[i].Frame + EyeDartList[i].Length)) {
                    current = i;
                    break;
                }

                current = i;
            }

            return current;
        }

        /// <summary>
        /// Sets the cursor that GetEyeDartStamp starts from.
        /// </summary>
        public LookType GetEyeDartType(int index) {
            m_lastEyeDartIndex = index;
            return EyeDartList[index].Type;
        }
        
        public TimeStampEyeDart GetEyeDart(int index) {
            m_lastEyeDartIndex = index;
            return EyeDartList[index];
        }

        public TimeStampEyeDart GetLastEyeDart() {
            if (EyeDartList != null && EyeDartList.Count > 0) {
                return EyeDartList[EyeDartList.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Does the same lookup as GetExpressionStamp, with its own cursor.
        /// </summary>
        public TimeStampEyeDart GetEyeDartStamp(float time) {
            int frame = SecondsToFrame(time);
            if (m_lastEyeDartIndex < 0 || m_lastEyeDartIndex > EyeDartList.Count-1 || EyeDartList[m_lastEyeDartIndex].Frame > frame) {
                m_lastEyeDartIndex = 0;
            }
            for (int i = m_lastEyeDartIndex; i < EyeDartList.Count; i++) {
                if (i < EyeDartList.Count - 1) {
                    if (frame >= EyeDartList[i].Frame && frame < EyeDartList[i + 1].Frame) {
                        m_lastEyeDartIndex = i;
                        return EyeDartList[i];
                    }
                } else {
                    if (frame >= EyeDartList[i].Frame) {
                        m_lastEyeDartIndex = i;
                        return EyeDartList[i];
                    }
                }
            }

            return null;
        }

        public TimeStampEyeDart GetNextEyeDart(int i) {
            if (i < EyeDartList.Count - 1) {
                return EyeDartList[i + 1];
            }

            return null;
        }

        public void RemoveEyeDart(int index) {
            EyeDartList.RemoveAt(index);
            sortEyeDartList();
            SaveAsset();
        }

        public int SortAndUpdateEyeDartIndex(TimeStampEyeDart st) {
            sortEyeDartList();
            return EyeDartList.IndexOf(st);
        }

        class EyeDartOrdering : IComparer<TimeStampEyeDart> {
            int IComparer<TimeStampEyeDart>.Compare(TimeStampEyeDart x, TimeStampEyeDart y) {
                return (x.Frame.CompareTo(y.Frame));
            }
        }

        private void sortEyeDartList() {
            EyeDartOrdering eo = new EyeDartOrdering();
            EyeDartList.Sort(eo);
        }
        #endregion

        #region Gestures
        /// <summary>
        /// Uses the same collision rule as AddExpression. An overlapping gesture is returned
        /// without taking gesture or mix.
        /// </summary>
        public TimeStampGesture AddGesture(int frame, int gesture, float mix) {
            int idx;
            TimeStampGesture st;
            if (IsGestureTimeOverlaping(out idx, -1, frame, 1)) {
                st = GestureList[idx];
            }
            else {
                st = new TimeStampGesture();
                st.GestureID = gesture;
                st.Frame = frame;
                st.MixDuration = mix;
                GestureList.Add(st);
                sortGestureList();
            }
            SaveAsset();
            return st;
        }

        public bool IsGestureTimeOverlaping(out int index, int ignoreIndex, int frame, int length) {
            int endFrame = frame + length;
            for (int i = 0; i < GestureList.Count; i++) {
                if (ignoreIndex >= 0) {
                    if (ignoreIndex == i) continue;
                }

                int start = GestureList[i].Frame;
                int end = GestureList[i].Frame + GestureList[i].Length;
                if ((frame >= start && frame <= end) || (endFrame >= start && endFrame <= end) || (start >= frame && start <= endFrame) || (end >= frame && end <= endFrame)){
                    index = i;
                    return true;
                }
            }

            index = -1;
            return false;
        }

        public bool ShouldUpdateGesture(float time, int current, out int index) {
            if (GestureList.Count == 0) {
                index = 0;
                return false;
            }

            int frame = SecondsToFrame(time);
            int oldIndex = current;
            if (current >= 0) {
                if (current > GestureList.Count - 1 || GestureList[current].Frame > frame) {
                    current = -1;
                }
            }
            int newIndex = GetCurrentGestureIndex(frame, current);
            index = newIndex;
            return newIndex != oldIndex && newIndex >= 0;
        }

        private int GetCurrentGestureIndex(int frame, int prev) {
            int current = prev;
            if (prev == -1) prev = 0;
            for (int i = prev; i < GestureList.Count; i++) {
                if (frame < GestureList[i].Frame) break;
                if (frame < (GestureList[i].Frame + GestureList[i].Length)) {
                    current = i;
                    break;
                }

                current = i;
            }

            return current;
        }

        public int GetGestureID(int index) {
            m_lastGestureIndex = index;
            return GestureList[index].GestureID;
        }

        public TimeStampGesture GetGesture(int index) {
            m_lastGestureIndex = index;
            return GestureList[index];
        }

        public TimeStampGesture GetLastGesture() {
            if (GestureList != null && GestureList.Count > 0) {
                return GestureList[GestureList.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Does the same lookup as GetExpressionStamp. This cursor starts at 0 and is changed only
        /// here and by GetGestureID and GetGesture, because OnStartLipsync does not reset it.
        /// </summary>
        public TimeStampGesture GetGestureStamp(float time) {
            int frame = SecondsToFrame(time);
            if (m_lastGestureIndex > GestureList.Count-1 || GestureList[m_lastGestureIndex].Frame > frame) {
                m_lastGestureIndex = 0;
            }
            for (int i = m_lastGestureIndex; i < GestureList.Count; i++) {
                if (i < GestureList.Count - 1) {
                    if (frame >= GestureList[i].Frame && frame < GestureList[i + 1].Frame) {
                        m_lastGestureIndex = i;
                        return GestureList[i];
                    }
                } else {
                    if (frame >= GestureList[i].Frame) {
                        m_lastGestureIndex = i;
                        return GestureList[i];
                    }
                }
            }

            return null;
        }

        public TimeStampGesture GetNextGesture(int i) {
            if (i < GestureList.Count - 1) {
                return GestureList[i + 1];
            }

            return null;
        }

        public void RemoveGesture(int index) {
            GestureList.RemoveAt(index);
            sortGestureList();
            SaveAsset();
        }

        /// <summary>
        /// As with lips, call this after editing st.Frame. Returns -1 if st is not in the list.
        /// </summary>
        public int SortAndUpdateGestureIndex(TimeStampGesture st) {
            sortGestureList();
            return GestureList.IndexOf(st);
        }

        class GestureOrdering : IComparer<TimeStampGesture> {
            int IComparer<TimeStampGesture>.Compare(TimeStampGesture x, TimeStampGesture y) {
                return (x.Frame.CompareTo(y.Frame));
            }
        }

        private void sortGestureList() {
            GestureOrdering eo = new GestureOrdering();
            GestureList.Sort(eo);
        }
        #endregion
    }
}
