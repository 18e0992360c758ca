/*
 * List entry for an Enum value. Its view name, display name and Name all come from
 * value.ToString().
 */
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.EntitySelectorView;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.EnumSelectorView.UI
{
    public class EnumSelectorEntry : SelectedListDataViewEntryWithProperty<Enum>
    {
        protected override string ViewName => value.ToString();

        public override string displayName => value.ToString();
        public string Name => value.ToString();
    }
}
