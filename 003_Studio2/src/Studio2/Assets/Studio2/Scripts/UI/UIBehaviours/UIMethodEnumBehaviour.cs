/*
 * Calls a method with an enum value parsed from strings; the method is found by name via
 * reflection on the bound property object. ResolveObject must have found the method before
 * SetEnumMethod is used.
 */
using System;
using UnityEngine;
using System.Reflection;
using Entities.Abstractions.Generics;
using Serilog;
using Entities.Abstractions.Helper;
using Studio2.CustomInspector;
using Entities.Helper;
using Assets.Studio2.Scripts.Managers;

namespace Studio2.Scripts.UI
{
    public class UIMethodEnumBehaviour : UIPropertyBehaviourBase
    {
        public string value;
        public string valueType;

        [SerializeField]
        [ReadOnly]
        public MethodInfo reflectedMethod;
        Serilog.ILogger _logger;
        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<UIMethodEnumBehaviour>().WithUnityContext(this);
        }

        public void SetEnumMethod()
        {
            // valueType must be a name that Type.GetType can resolve, and value must be a member
            // name of that enum; otherwise Enum.Parse throws.
            object obj = Enum.Parse(Type.GetType(valueType), value);
            reflectedMethod.Invoke(serializedPropertyObject, new object[] { obj });
        }

        protected override void ResolveObject()
        {
            var methods = ReflectionHelper.GetAllMethods(serializedPropertyObject.GetType(), 
                BindingFlags.Instance // Include Instance methods
                | BindingFlags.Public // Include Public methods
                | BindingFlags.NonPublic // Include Private methods
            );

            // Takes the first instance method whose name equals path, so when there are overloads,
            // whichever comes first in the returned list wins.
            foreach (var method in methods)
            {
                if (method is not MethodInfo methodInfo) continue;
                if (methodInfo.Name != path) continue;

                reflectedMethod = methodInfo;
                break;
            }

            if (reflectedMethod == null)
            {
                // Logged only in play mode, so resolution at editor time stays quiet.
                if (Application.isPlaying)
                    _logger.Error("No Method found with path:" + path, this.transform);

                return;
            }
        }
    }
}
