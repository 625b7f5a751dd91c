// Stand-in for Unity's MonoBehaviour with coroutines (yield null, WaitForSeconds, a nested Coroutine)
// and InvokeRepeating, run by the host's frame loop in Engine.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal bool done;
        internal object wait;
        internal float resumeAt;
        internal int frame;

        internal bool Ready
        {
            get
            {
                var nested = wait as Coroutine;
                if (nested != null) return nested.done;
                return wait is WaitForSeconds ? Time.time >= resumeAt : Time.frameCount > frame;
            }
        }

        internal void Step(MonoBehaviour owner)
        {
            if (!Engine.Try(() => { done = !routine.MoveNext(); })) done = true;
            if (done) return;
            wait = routine.Current is IEnumerator e ? owner.StartCoroutine(e) : routine.Current;
            var seconds = wait as WaitForSeconds;
            if (seconds != null) resumeAt = Time.time + seconds.seconds;
            frame = Time.frameCount;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();
        internal List<(string method, float next, float rate)> invokes = new List<(string, float, float)>();

        internal override void OnClone()
        {
            base.OnClone();
            coroutines = new List<Coroutine>();
            invokes = new List<(string, float, float)>();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine };
            coroutines.Add(c);
            c.Step(this);
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add((methodName, Time.time + time, repeatRate));
        }

        internal void RunCoroutines()
        {
            for (int i = 0; i < invokes.Count; i++)
            {
                var inv = invokes[i];
                if (Time.time < inv.next) continue;
                invokes[i] = (inv.method, inv.next + inv.rate, inv.rate);
                Engine.Send(this, inv.method);
            }
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.Ready) c.Step(this);
            coroutines.RemoveAll(c => c.done);
        }

        internal virtual void NetworkFrame() { }
    }
}
