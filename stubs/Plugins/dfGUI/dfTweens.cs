// Stand-in for dfGUI's tweens (dfTweenPlayableBase, dfTweenComponentBase, dfTweenComponent<T>, dfTweenFloat, dfTweenVector3, dfTweenGroup) and dfComponentMemberInfo: move a component member's value over time in the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// A member (field or property) of a component, e.g. a dfControl's "RelativePosition" or "Opacity".
[Serializable]
public class dfComponentMemberInfo
{
    public Component Component;
    public string MemberName = "";

    public bool IsValid
    {
        get { return Component != null && !string.IsNullOrEmpty(MemberName) && (Property != null || Field != null); }
    }

    PropertyInfo Property
    {
        get { return Component.GetType().GetProperty(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
    }

    FieldInfo Field
    {
        get { return Component.GetType().GetField(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
    }

    public void SetValue(object value)
    {
        PropertyInfo p = Property;
        if (p != null)
        {
            p.SetValue(Component, value, null);
        }
        else
        {
            Field.SetValue(Component, value);
        }
    }
}

public abstract class dfTweenPlayableBase : MonoBehaviour
{
    public event TweenNotification TweenStarted;
    public event TweenNotification TweenCompleted;

    public abstract bool IsPlaying { get; }
    public abstract void Play();
    public abstract void Stop();
    public abstract void Reset();

    protected void RaiseStarted()
    {
        if (TweenStarted != null)
        {
            TweenStarted(this);
        }
    }

    protected void RaiseCompleted()
    {
        if (TweenCompleted != null)
        {
            TweenCompleted(this);
        }
    }
}

// Runs on unscaled time, so GUI tweens also play while the game is paused (Time.timeScale 0).
public abstract class dfTweenComponentBase : dfTweenPlayableBase
{
    [SerializeField] protected dfComponentMemberInfo target = new dfComponentMemberInfo();
    [SerializeField] protected float length = 1f;
    [SerializeField] protected float delay;
    [SerializeField] protected dfTweenLoopType loopType;
    [SerializeField] protected bool autoRun;
    [SerializeField] protected dfTweenState state;

    protected float elapsed;
    protected bool reversed;

    public float Length { get { return length; } set { length = Mathf.Max(0f, value); } }

    public override bool IsPlaying
    {
        get { return state == dfTweenState.Playing || state == dfTweenState.Started; }
    }

    // Starts from StartValue (after StartDelay); an already playing tween restarts.
    public override void Play()
    {
        elapsed = -delay;
        reversed = false;
        state = dfTweenState.Started;
        RaiseStarted();
        if (delay <= 0f)
        {
            Apply(0f);
        }
    }

    public override void Stop()
    {
        state = dfTweenState.Stopped;
    }

    // Stops and puts the target back to StartValue.
    public override void Reset()
    {
        state = dfTweenState.Stopped;
        Apply(0f);
    }

    void Start()
    {
        if (autoRun && !IsPlaying)
        {
            Play();
        }
    }

    void Update()
    {
        if (!IsPlaying)
        {
            return;
        }
        elapsed += Time.unscaledDeltaTime;
        if (elapsed < 0f)
        {
            return;
        }
        state = dfTweenState.Playing;
        if (elapsed < length)
        {
            Apply(length > 0f ? elapsed / length : 1f);
            return;
        }
        Apply(1f);
        if (loopType == dfTweenLoopType.Once)
        {
            state = dfTweenState.Stopped;
            RaiseCompleted();
            return;
        }
        elapsed = 0f;
        if (loopType == dfTweenLoopType.PingPong)
        {
            reversed = !reversed;
        }
    }

    // Writes the value at this point of the run (0 = start, 1 = end) to the target.
    void Apply(float t)
    {
        if (target != null && target.IsValid)
        {
            target.SetValue(ValueAt(reversed ? 1f - t : t));
        }
    }

    protected abstract object ValueAt(float t);
}

public abstract class dfTweenComponent<T> : dfTweenComponentBase
{
    [SerializeField] protected T startValue;
    [SerializeField] protected T endValue;

    public T StartValue { get { return startValue; } set { startValue = value; } }
    public T EndValue { get { return endValue; } set { endValue = value; } }

    protected override object ValueAt(float t)
    {
        return Lerp(startValue, endValue, t);
    }

    public abstract T Lerp(T start, T end, float t);
}

public class dfTweenFloat : dfTweenComponent<float>
{
    public override float Lerp(float start, float end, float t)
    {
        return start + (end - start) * t;
    }
}

public class dfTweenVector3 : dfTweenComponent<Vector3>
{
    public override Vector3 Lerp(Vector3 start, Vector3 end, float t)
    {
        return start + (end - start) * t;
    }
}

// Plays its tweens one after another (Sequence) or all at once (Concurrent).
public class dfTweenGroup : dfTweenPlayableBase
{
    public enum TweenGroupMode
    {
        Concurrent,
        Sequence
    }

    public List<dfTweenPlayableBase> Tweens = new List<dfTweenPlayableBase>();
    public TweenGroupMode Mode = TweenGroupMode.Sequence;

    int current = -1;

    public override bool IsPlaying
    {
        get { return current >= 0; }
    }

    public override void Play()
    {
        Stop();
        if (Tweens.Count(t => t != null) == 0)
        {
            return;
        }
        current = 0;
        RaiseStarted();
        if (Mode == TweenGroupMode.Concurrent)
        {
            foreach (dfTweenPlayableBase t in Tweens.Where(t => t != null))
            {
                t.Play();
            }
        }
        else
        {
            PlayCurrent();
        }
    }

    void PlayCurrent()
    {
        while (current < Tweens.Count && Tweens[current] == null)
        {
            current++;
        }
        if (current < Tweens.Count)
        {
            Tweens[current].Play();
        }
    }

    public override void Stop()
    {
        if (current < 0)
        {
            return;
        }
        current = -1;
        foreach (dfTweenPlayableBase t in Tweens.Where(t => t != null))
        {
            t.Stop();
        }
    }

    public override void Reset()
    {
        Stop();
        foreach (dfTweenPlayableBase t in Enumerable.Reverse(Tweens).Where(t => t != null))
        {
            t.Reset();
        }
    }

    void Update()
    {
        if (current < 0)
        {
            return;
        }
        if (Mode == TweenGroupMode.Concurrent)
        {
            if (Tweens.Any(t => t != null && t.IsPlaying))
            {
                return;
            }
        }
        else
        {
            if (current < Tweens.Count && Tweens[current].IsPlaying)
            {
                return;
            }
            current++;
            PlayCurrent();
            if (current < Tweens.Count)
            {
                return;
            }
        }
        current = -1;
        RaiseCompleted();
    }
}
