// Stand-in for the engine's player loop, which the game's executable runs and which is not here:
// the loaded scene and a clock that the host drives one tick at a time. On each tick new behaviours
// get Start, coroutines whose wait has passed resume, and a plain physics step lets every active
// Rigidbody that is not kinematic fall and land once.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeAt)> routines = new List<(MonoBehaviour, IEnumerator, float)>();

        public static float time { get; private set; }

        public static void Tick(float seconds = 0f)
        {
            time += seconds;
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var routine in routines.Where(r => r.resumeAt <= time).ToList())
            {
                routines.Remove(routine);
                Step(routine.owner, routine.routine);
            }
            foreach (Rigidbody body in Active<Rigidbody>())
            {
                if (body.isKinematic)
                {
                    body.landed = false;
                }
                else if (!body.landed)
                {
                    body.landed = true;
                    body.velocity = body.angularVelocity = Vector3.zero;
                    foreach (MonoBehaviour behaviour in body.gameObject.components.OfType<MonoBehaviour>().ToList())
                    {
                        behaviour.Send("OnCollisionEnter", new Collision());
                    }
                }
            }
        }

        /// <summary>Leaves the scene, as leaving the game does: every object in it is destroyed.</summary>
        public static void Unload()
        {
            foreach (GameObject root in roots.ToList())
            {
                Object.Destroy(root);
            }
        }

        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                routines.Add((owner, routine, time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
            }
        }

        private static List<T> Active<T>() => roots.ToList().SelectMany(r => r.Tree()).Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();
    }
}
