/*
 * Creates property entries for a list of exposed details and keeps them tied to the active scene.
 * The scene is stored, so entries created later receive it in OnEntryToBeCreated.
 * UpdateActiveScene pushes a new scene, and UpdateChildrenValues pushes a changed path, to every
 * existing entry.
 */
using EntityTypes;
using TMPro;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView
{
    using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;
    using Studio2.Scripts.Models;
    using StudioRuntimes;

    public class StudioComponentManager : EntryGenericInstancer<StudioComponentPropertyEntry>
    {
        private IStudioScene activeScene;

        protected override void OnEntryToBeCreated(StudioComponentPropertyEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.UpdateActiveScene(activeScene);
        }

        public void UpdateChildrenValues(string path)
        {
            foreach (var entry in entries)
            {
                entry.UpdateValues(path);
            }
        }

        public void UpdateActiveScene(IStudioScene studioScene)
        {
            activeScene = studioScene;
            foreach (var entry in entries)
            {
                entry.UpdateActiveScene(studioScene);
            }
        }
    }
}
