// Stand-in for DOTween (DG.Tweening, DG.Tweening.Core): a small working replacement, written from the calls in src/.
// Tweens interpolate over game time on the engine's frame loop (UnityEngine.Engine.Frame, Time.deltaTime), apply their
// eased value to the target and call their callbacks. A tween is a plain class; killing it does not make it null.
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Only these five eases exist in this stub, and any value not handled in EaseCurves is
    /// evaluated as OutQuad; DOTween itself offers many more eases.
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine,
        InOutSine,
        OutQuad,
        InOutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>
    /// This stub has only Linear and CatmullRom, whereas DOTween also offers CubicBezier paths.
    /// </summary>
    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public enum PathMode
    {
        Full3D
    }

    /// <summary>
    /// Only Fast and LocalAxisAdd exist here; DOTween also has FastBeyond360 and WorldAxisAdd.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        LocalAxisAdd
    }

    public enum ShakeRandomnessMode
    {
        Full,
        Harmonic
    }

    public enum LinkBehaviour
    {
        KillOnDestroy
    }

    /// <summary>
    /// A running animation: a span of game time (after an optional delay, repeated by its loops) that is rendered
    /// each frame and calls OnComplete when it ends.
    /// </summary>
    public abstract class Tween
    {
        internal object Target;
        internal float Duration;
        internal float Delay;
        internal int Loops = 1;
        internal LoopType LoopType = LoopType.Restart;
        internal Ease EaseType = Ease.OutQuad;
        internal GameObject LinkTarget;
        internal TweenCallback OnCompleteCallback;
        internal bool Active = true;
        internal bool Playing = true;
        internal bool Started;
        internal bool Completed;
        internal bool JustCreated = true;
        internal bool InSequence;
        internal float Elapsed;

        protected Tween()
        {
            TweenManager.Add(this);
        }

        /// <summary>The whole span of this tween: delay plus every loop (an endless tween counts one loop).</summary>
        internal float FullDuration => Delay + Duration * (Loops > 0 ? Loops : 1);

        /// <summary>Takes the start values from the target, once, when the delay has passed.</summary>
        protected virtual void Startup()
        {
        }

        /// <summary>Sets the target to the value at eased position p (0 = start, 1 = end).</summary>
        protected abstract void Apply(float p);

        /// <summary>Puts the tween at the given time since it began (delay included) and fires its callbacks.</summary>
        internal void Render(float time)
        {
            if (time < Delay)
            {
                return;
            }

            if (!Started)
            {
                Started = true;
                Startup();
            }

            float t = time - Delay;
            bool endless = Loops < 0 && !InSequence;
            int loopCount = Loops > 0 ? Loops : 1;
            bool done = !endless && (Duration <= 0f || t >= Duration * loopCount);
            int loop;
            float local;
            if (done)
            {
                loop = loopCount - 1;
                local = Duration;
            }
            else
            {
                loop = Duration > 0f ? (int)(t / Duration) : 0;
                local = t - loop * Duration;
            }

            float fraction = Duration > 0f ? Mathf.Clamp01(local / Duration) : 1f;
            if (LoopType == LoopType.Yoyo && loop % 2 == 1)
            {
                fraction = 1f - fraction;
            }

            Apply(EaseCurves.Evaluate(EaseType, fraction));

            if (done && !Completed)
            {
                Completed = true;
                TweenManager.Call(OnCompleteCallback);
                if (!InSequence)
                {
                    Kill(false);
                }
            }
        }

        internal void Kill(bool complete)
        {
            if (!Active)
            {
                return;
            }

            if (complete && !Completed)
            {
                Render(FullDuration);
            }

            Active = false;
            Playing = false;
            TweenManager.Remove(this);
        }

        /// <summary>True while the target (and the linked GameObject) still exists.</summary>
        internal bool TargetAlive()
        {
            if (!ReferenceEquals(LinkTarget, null) && LinkTarget == null)
            {
                return false;
            }

            if (Target is UnityEngine.Object unityTarget)
            {
                return unityTarget != null;
            }

            return true;
        }

        internal bool IsTargetOrId(object targetOrId)
        {
            if (ReferenceEquals(this, targetOrId) || ReferenceEquals(Target, targetOrId))
            {
                return true;
            }

            // A tween is also matched when its target is a Component on the given GameObject, so
            // killing a GameObject here stops the tweens on its transform; DOTween compares the
            // argument only with each tween's target or id.
            return Target is Component component && component != null && ReferenceEquals(component.gameObject, targetOrId);
        }
    }

    /// <summary>A tween that moves one value from a start to an end.</summary>
    public abstract class Tweener : Tween
    {
        internal float LookAhead = -1f;
        internal TweenCallback<int> OnWaypointChangeCallback;
    }

    /// <summary>A value tween over a getter and setter; the start is read when the tween starts.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly T _endValue;
        private readonly Func<T, T, float, T> _lerp;
        private T _startValue;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            Target = target;
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            Duration = duration;
            _lerp = lerp;
        }

        protected override void Startup()
        {
            _startValue = _getter();
        }

        protected override void Apply(float p)
        {
            _setter(_lerp(_startValue, _endValue, p));
        }
    }

    /// <summary>A tween with its own value rule (shakes, jumps, relative rotations, paths, virtual floats).</summary>
    internal class CustomTweener : Tweener
    {
        private readonly Action _startup;
        private readonly Action<float> _apply;

        internal CustomTweener(object target, float duration, Action startup, Action<float> apply)
        {
            Target = target;
            Duration = duration;
            _startup = startup;
            _apply = apply;
        }

        protected override void Startup()
        {
            _startup?.Invoke();
        }

        protected override void Apply(float p)
        {
            _apply(p);
        }
    }

    /// <summary>A timeline of tweens: Append puts one after the end, Join starts one with the last placed.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> _children = new List<KeyValuePair<float, Tween>>();
        private float _lastInsertTime;

        internal Sequence()
        {
            EaseType = Ease.Linear;
        }

        internal void Insert(float atTime, Tween tween)
        {
            tween.InSequence = true;
            TweenManager.Remove(tween);
            _children.Add(new KeyValuePair<float, Tween>(atTime, tween));
            _lastInsertTime = atTime;
            Duration = Math.Max(Duration, atTime + tween.FullDuration);
        }

        internal float End => Duration;

        internal float LastInsertTime => _lastInsertTime;

        protected override void Apply(float p)
        {
            float time = p * Duration;
            foreach (var child in _children)
            {
                if (time >= child.Key && child.Value.Active && !child.Value.Completed)
                {
                    child.Value.Render(Math.Min(time - child.Key, child.Value.FullDuration));
                }
            }
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the tweens whose target or id is the given object (a tween passed in is killed itself).</summary>
        /// <summary>Kills every tween (the host's reset between worlds).</summary>
        public static void KillAll()
        {
            TweenManager.KillAll();
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.KillMatching(targetOrId, complete);
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after delay seconds. The game never changes Time.timeScale, so game time is used either way.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var tween = new CustomTweener(null, 0f, null, p => { });
            tween.Delay = delay;
            tween.EaseType = Ease.Linear;
            tween.OnCompleteCallback = callback;
            return tween;
        }

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return new CustomTweener(null, duration, null, p => onVirtualUpdate(from + (to - from) * p));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.Delay = delay;
            return t;
        }

        /// <summary>loops -1 repeats for ever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.Loops = loops == 0 ? 1 : loops;
            t.LoopType = loopType;
            return t;
        }

        /// <summary>Ties the tween to a GameObject: it is killed when that object is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour = LinkBehaviour.KillOnDestroy) where T : Tween
        {
            t.LinkTarget = gameObject;
            return t;
        }

        /// <summary>A path tween turns its target to look at the point lookAhead (0-1 of the path) further on.</summary>
        public static Tweener SetLookAt(this Tweener t, float lookAhead)
        {
            t.LookAhead = lookAhead;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnCompleteCallback = action;
            return t;
        }

        /// <summary>Called with the index of each path waypoint reached; 0 is the start position.</summary>
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tweener
        {
            t.OnWaypointChangeCallback = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Insert(s.End, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Insert(s.LastInsertTime, t);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t.Playing = true;
            return t;
        }

        /// <summary>For a coroutine: yields until the tween has completed or been killed.</summary>
        public static IEnumerator WaitForCompletion(this Tween t)
        {
            while (t.Active && !t.Completed)
            {
                yield return null;
            }
        }
    }

    /// <summary>The tween extensions on Transform and Slider that src/ calls.</summary>
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored here and in the other shortcuts that take it, while
        /// DOTween rounds the tweened values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector3>(target, () => target.position, v => target.position = v, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float>(target, () => target.position.y, y =>
            {
                Vector3 p = target.position;
                target.position = new Vector3(p.x, y, p.z);
            }, endValue, duration, LerpFloat);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return new TweenerCore<Vector3>(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration, Vector3.LerpUnclamped);
        }

        /// <summary>Fast turns the shortest way to the given euler angles; LocalAxisAdd turns by them around the local axes.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                Quaternion start = Quaternion.identity;
                return new CustomTweener(target, duration, () => start = target.localRotation,
                    p => target.localRotation = start * Quaternion.Euler(endValue * p));
            }

            return new TweenerCore<Quaternion>(target, () => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration, Quaternion.Slerp);
        }

        /// <summary>
        /// The mode argument is ignored and the rotation always takes the shortest way to the end
        /// angles, unlike DOTween, which honours every RotateMode here as it does in DORotate.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new TweenerCore<Quaternion>(target, () => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration, Quaternion.Slerp);
        }

        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(target, endValue, jumpPower, numJumps, duration, () => target.position, v => target.position = v);
        }

        public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(target, endValue, jumpPower, numJumps, duration, () => target.localPosition, v => target.localPosition = v);
        }

        /// <summary>
        /// The randomness and randomnessMode arguments are ignored. The shake is a fixed sine swing
        /// along the strength vector, whereas DOTween shakes in random directions.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            Vector3 start = Vector3.one;
            return Shake(target, duration, new Vector3(strength, strength, strength), vibrato, fadeOut, () => start = target.localScale,
                offset => target.localScale = start + offset);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return target.DOShakeRotation(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut, randomnessMode);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            Quaternion start = Quaternion.identity;
            return Shake(target, duration, strength, vibrato, fadeOut, () => start = target.localRotation,
                offset => target.localRotation = start * Quaternion.Euler(offset));
        }

        /// <summary>Moves along the waypoints from the current position, at an even speed over the whole length.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            TweenPath route = null;
            int waypoint = -1;
            CustomTweener tween = null;
            tween = new CustomTweener(target, duration, () => route = new TweenPath(target.position, path, pathType, resolution), p =>
            {
                target.position = route.PointAt(p);
                if (tween.LookAhead >= 0f)
                {
                    Vector3 ahead = route.PointAt(Math.Min(1f, p + Math.Max(tween.LookAhead, 0.0001f))) - target.position;
                    if (ahead.sqrMagnitude > 1e-8f)
                    {
                        target.rotation = Quaternion.LookRotation(ahead);
                    }
                }

                int reached = route.WaypointAt(p);
                while (waypoint < reached)
                {
                    waypoint++;
                    if (tween.OnWaypointChangeCallback != null)
                    {
                        int index = waypoint;
                        TweenManager.Call(() => tween.OnWaypointChangeCallback(index));
                    }
                }
            });
            return tween;
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float>(target, () => target.value, v => target.value = v, endValue, duration, LerpFloat);
        }

        private static float LerpFloat(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>Moves to endValue while hopping numJumps times, each hop jumpPower above the straight line.</summary>
        private static Tweener Jump(Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, Func<Vector3> get, Action<Vector3> set)
        {
            Vector3 start = Vector3.zero;
            int jumps = Math.Max(1, numJumps);
            return new CustomTweener(target, duration, () => start = get(), p =>
            {
                Vector3 line = Vector3.LerpUnclamped(start, endValue, p);
                float hop = p * jumps - (float)Math.Floor(p * jumps);
                if (p >= 1f)
                {
                    hop = 0f;
                }

                set(line + new Vector3(0f, jumpPower * 4f * hop * (1f - hop), 0f));
            });
        }

        /// <summary>Swings back and forth vibrato times a second around the start, shrinking to nothing when fadeOut is set.</summary>
        private static Tweener Shake(Transform target, float duration, Vector3 strength, int vibrato, bool fadeOut, Action startup, Action<Vector3> set)
        {
            var tween = new CustomTweener(target, duration, startup, p =>
            {
                float swings = Math.Max(1, vibrato) * Math.Max(duration, 0.0001f);
                float wave = (float)Math.Sin(p * swings * 2.0 * Math.PI);
                float fade = fadeOut ? 1f - p : 1f;
                set(p >= 1f ? Vector3.zero : strength * (wave * fade));
            });
            tween.EaseType = Ease.Linear;
            return tween;
        }
    }

    /// <summary>A path as a polyline measured by length, remembering which waypoint each stretch leads to.</summary>
    internal sealed class TweenPath
    {
        private readonly List<Vector3> _points = new List<Vector3>();
        private readonly List<int> _segmentOf = new List<int>();
        private readonly List<float> _lengthAt = new List<float>();

        internal TweenPath(Vector3 start, Vector3[] waypoints, PathType type, int resolution)
        {
            var nodes = new List<Vector3> { start };
            nodes.AddRange(waypoints);
            int steps = type == PathType.CatmullRom ? Math.Max(1, resolution) : 1;
            _points.Add(start);
            _segmentOf.Add(0);
            _lengthAt.Add(0f);
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                for (int s = 1; s <= steps; s++)
                {
                    float u = (float)s / steps;
                    Vector3 point = type == PathType.CatmullRom
                        ? CatmullRom(nodes[Math.Max(i - 1, 0)], nodes[i], nodes[i + 1], nodes[Math.Min(i + 2, nodes.Count - 1)], u)
                        : nodes[i + 1];
                    _lengthAt.Add(_lengthAt[_lengthAt.Count - 1] + Vector3.Distance(_points[_points.Count - 1], point));
                    _points.Add(point);
                    _segmentOf.Add(i);
                }
            }
        }

        private float Length => _lengthAt[_lengthAt.Count - 1];

        internal Vector3 PointAt(float p)
        {
            if (_points.Count == 1 || Length <= 0f)
            {
                return _points[_points.Count - 1];
            }

            float distance = Mathf.Clamp01(p) * Length;
            int k = Stretch(distance);
            float span = _lengthAt[k + 1] - _lengthAt[k];
            float u = span > 0f ? (distance - _lengthAt[k]) / span : 1f;
            return Vector3.LerpUnclamped(_points[k], _points[k + 1], u);
        }

        /// <summary>The last waypoint reached at p: 0 at the start, the number of waypoints at the end.</summary>
        internal int WaypointAt(float p)
        {
            if (p >= 1f || _points.Count == 1)
            {
                return _segmentOf[_segmentOf.Count - 1] + (_points.Count > 1 ? 1 : 0);
            }

            return _segmentOf[Stretch(Mathf.Clamp01(p) * Length) + 1];
        }

        private int Stretch(float distance)
        {
            for (int k = 0; k < _points.Count - 2; k++)
            {
                if (distance < _lengthAt[k + 1])
                {
                    return k;
                }
            }

            return _points.Count - 2;
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }

    internal static class EaseCurves
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2.0);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) * 0.5f : OutBounce(2f * t - 1f) * 0.5f + 0.5f;
                default:
                    return -t * (t - 2f);
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }

            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }

            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }

            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }

    /// <summary>Keeps the running tweens and advances them once a frame on Engine.Frame (on the main thread).</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.Frame += Update;
        }

        internal static void Add(Tween tween)
        {
            lock (Tweens)
            {
                Tweens.Add(tween);
            }
        }

        internal static void Remove(Tween tween)
        {
            lock (Tweens)
            {
                Tweens.Remove(tween);
            }
        }

        private static Tween[] Snapshot()
        {
            lock (Tweens)
            {
                return Tweens.ToArray();
            }
        }

        internal static int KillMatching(object targetOrId, bool complete)
        {
            if (targetOrId == null)
            {
                return 0;
            }

            int killed = 0;
            foreach (var tween in Snapshot())
            {
                if (tween.IsTargetOrId(targetOrId))
                {
                    tween.Kill(complete);
                    killed++;
                }
            }

            return killed;
        }

        /// <summary>A callback that throws is reported and the tween goes on, as DOTween's safe mode does.</summary>
        internal static void Call(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        /// <summary>A tween counts time from the frame after it was made, so a 2 s delay ends 2 s of game time later.</summary>
        private static void Update()
        {
            foreach (var tween in Snapshot())
            {
                if (!tween.Active)
                {
                    continue;
                }

                if (!tween.TargetAlive())
                {
                    tween.Kill(false);
                    continue;
                }

                if (!tween.Playing)
                {
                    continue;
                }

                if (tween.JustCreated)
                {
                    tween.JustCreated = false;
                }
                else
                {
                    tween.Elapsed += Time.deltaTime;
                }

                try
                {
                    tween.Render(tween.Elapsed);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: the broken tween is killed and the others go on.
                    Debug.LogWarning("DOTween: a tween that failed was killed: " + e.Message);
                    tween.Kill(false);
                }
            }
        }

        internal static void KillAll()
        {
            foreach (var tween in Snapshot())
            {
                tween.Kill(false);
            }
        }
    }
}

namespace DG.Tweening
{
    /// <summary>The DOTween animation component; the game only stops its tweens.</summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        /// <summary>Kills every tween on this object, its transform or this component.</summary>
        public void DOKill()
        {
            DOTween.Kill(this);
            DOTween.Kill(transform);
            DOTween.Kill(gameObject);
        }
    }
}
