/*
 * Stand-in for the Unity engine (plain, not a rebuilt engine): Component, Behaviour and
 * MonoBehaviour, plus the coroutine types (YieldInstruction, WaitForSeconds, Coroutine).
 * MonoBehaviour declares no Awake/Start/FixedUpdate/OnDestroy: StandInEngine finds a subclass's
 * own methods by name.
 */
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject is null ? base.name : gameObject.name; }
            set
            {
                if (gameObject is null) base.name = value;
                else gameObject.name = value;
            }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public bool awakeCalled;
        public bool startCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => StandInEngine.StartCoroutine(this, routine);
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        public float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // A running routine; it resumes in the first step numbered resumeStep or later whose time reaches resumeAt.
    public class Coroutine : YieldInstruction
    {
        public MonoBehaviour owner;
        public IEnumerator routine;
        public int resumeStep;
        public float resumeAt;
    }
}
