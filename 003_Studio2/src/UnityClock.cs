using System;
using Entities.Animator;
using UnityEngine;

/// <summary>The player loop's clock: ticks once a frame with the seconds since the last frame, for the animators.</summary>
public class UnityClock : MonoBehaviour, IAnimatorClock
{
    private static UnityClock s_instance;

    public event EventHandler<float> onTick;

    /// <summary>The clock of the running program, made on first use.</summary>
    public static UnityClock instance
    {
        get
        {
            if (s_instance == null)
            {
                var clockObject = new GameObject(nameof(UnityClock));
                s_instance = clockObject.AddComponent<UnityClock>();
            }
            return s_instance;
        }
    }

    private void Update()
    {
        onTick?.Invoke(this, Time.deltaTime);
    }
}
