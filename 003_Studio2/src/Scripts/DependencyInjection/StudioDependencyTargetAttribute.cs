/*
 * Marks environment members with a settable StudioInjectionKey. KeyObject boxes the key, so it
 * matches StudioInjectAttribute keys holding the same value.
 */
using System;
using UnityEngine;

namespace Studio2.Scripts.DependencyInjection
{
    //These target the Environment fields

    public class StudioDependencyTargetAttribute : DependencyTargetAttribute, IInjectTargetAttribute
    {
        public StudioInjectionKey Key { get; set; }
        public override object KeyObject => Key;
    }
}
