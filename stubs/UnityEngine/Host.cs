// Stand-in for Unity's player loop: the host's calls that run one frame (Start, Update, coroutines, tweens) and drop the scene.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Routine> Routines = new List<Routine>();

        public static void RunFrame(float deltaTime)
        {
            Keyboard.current.BeginFrame();
            // Behaviours are picked by their object's active state alone. This stub has no enabled
            // flag, which Unity also checks before Start and Update.
            MonoBehaviour[] behaviours = Objects
                .Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.Components)
                .OfType<MonoBehaviour>()
                .Where(behaviour => behaviour.IsAwake)
                .ToArray();

            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => !behaviour.IsStarted))
            {
                behaviour.IsStarted = true;
                behaviour.SendMessage("Start");
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.SendMessage("Update");
            }

            foreach (Routine routine in Routines.ToArray())
            {
                if (!routine.Step(deltaTime))
                {
                    Routines.Remove(routine);
                }
            }

            DOTween.Step(deltaTime);
        }

        public static void Reset()
        {
            Objects.Clear();
            Routines.Clear();
            DOTween.Clear();
            Keyboard.Reset();
        }

        internal static void Register(GameObject gameObject)
        {
            Objects.Add(gameObject);
        }

        internal static void StartRoutine(IEnumerator steps)
        {
            Routine routine = new Routine(steps);
            if (routine.MoveNext())
            {
                Routines.Add(routine);
            }
        }

        private sealed class Routine
        {
            private readonly IEnumerator steps;
            private float wait;

            public Routine(IEnumerator steps)
            {
                this.steps = steps;
            }

            public bool MoveNext()
            {
                if (!steps.MoveNext())
                {
                    return false;
                }

                wait = steps.Current is WaitForSeconds waitForSeconds ? waitForSeconds.Seconds : 0f;
                return true;
            }

            public bool Step(float deltaTime)
            {
                wait -= deltaTime;
                return wait > 0f || MoveNext();
            }
        }
    }
}
