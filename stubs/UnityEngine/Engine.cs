// Stand-in for the Unity engine, not the engine: the scene that a host builds and the frame loop
// that sends the scripts Start, Update, trigger contacts, coroutine steps and LateUpdate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // The scenes of the build, by name, each built in code by the host.
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        private static double time;

        internal class Coroutine
        {
            internal MonoBehaviour owner;
            internal IEnumerator steps;
            internal double resumeAt;

            // Runs to the next yield; false once the routine has finished.
            internal bool MoveNext()
            {
                if (!steps.MoveNext())
                {
                    return false;
                }
                resumeAt = time + ((steps.Current as WaitForSeconds)?.seconds ?? 0);
                return true;
            }
        }

        // A prefab is cloned by Instantiate but is not in the scene itself.
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            objects.Remove(prefab);
            return prefab;
        }

        internal static void LoadScene(string name)
        {
            objects.ToList().ForEach(Remove);
            scenes[name]();
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var behaviour in behaviours.Where(b => !b.started && b.isActiveAndEnabled))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            TriggerContacts();
            SendAll(behaviours, "Update");
            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutine.owner.destroyed || (time >= coroutine.resumeAt && !coroutine.MoveNext()))
                {
                    coroutines.Remove(coroutine);
                }
            }
            SendAll(behaviours, "LateUpdate");
            destroyQueue.ForEach(Remove);
            destroyQueue.Clear();
            Input.EndFrame();
        }

        // Sends OnTriggerEnter2D to both sides of each contact that began since the last frame.
        private static void TriggerContacts()
        {
            var colliders = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToArray();
            var touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    var pair = (colliders[i], colliders[j]);
                    if (!colliders[i].Overlaps(colliders[j]))
                    {
                        continue;
                    }
                    touching.Add(pair);
                    if (!contacts.Contains(pair))
                    {
                        SendAll(colliders[i].gameObject.components.OfType<MonoBehaviour>(), "OnTriggerEnter2D", colliders[j]);
                        SendAll(colliders[j].gameObject.components.OfType<MonoBehaviour>(), "OnTriggerEnter2D", colliders[i]);
                    }
                }
            }
            contacts = touching;
        }

        // Destroyed and inactive objects, and those not started yet, get no messages.
        private static void SendAll(IEnumerable<MonoBehaviour> behaviours, string message, params object[] args)
        {
            foreach (var behaviour in behaviours.ToList())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, message, args);
                }
            }
        }

        // Messages reach private methods too, found by name as Unity finds them.
        private static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            var method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        private static void Remove(GameObject obj)
        {
            obj.destroyed = obj.transform.destroyed = true;
            obj.components.ForEach(c => c.destroyed = true);
            objects.Remove(obj);
        }
    }
}
