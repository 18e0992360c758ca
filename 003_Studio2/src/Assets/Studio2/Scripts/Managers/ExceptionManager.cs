using System;
using System.Collections.Generic;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using StudioRuntimes.Managers;
using UnityEngine.CrashReportHandler;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Caches and adds custom metadata to Unity's built in exception handler
    /// </summary>
    public class ExceptionManager : IDisposable
    {
        private readonly ISceneManager _sceneManager;
        private readonly EventVariable<RmpProject> _selectedProject;
        private readonly Dictionary<string, string> _userReportMetaData = new Dictionary<string, string>();

        public ExceptionManager(ISceneManager sceneManager, EventVariable<RmpProject> selectedProjectEventVariable)
        {
            _userReportMetaData.Add("environment", Studio2Environment.Environment.ToString());

            _sceneManager = sceneManager;
            sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;

            _selectedProject = selectedProjectEventVariable;
            _selectedProject.onValueChanged += SelectedProject_onValueChanged;

            // We only want to set the unity_editor to false if this is a build
#if !UNITY_EDITOR
            AddCustomMetadata("unity_editor", "false");
#endif
        }

        public void Dispose()
        {
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;

            _selectedProject.onValueChanged -= SelectedProject_onValueChanged;
        }

        public void UpdateLoggedInUserID(UserId userId)
        {
            AddCustomMetadata("studioUserId", userId?.Value);
        }

        public void UpdateSelectedTeamID(TeamId teamId)
        {
            AddCustomMetadata("teamId", teamId?.Value);
        }

        private void SelectedProject_onValueChanged(object sender, RmpProject e)
        {
            if (e == null)
            {
                RemoveCustomMetadata("projectId");
                return;
            }
            
            AddCustomMetadata("projectId", e.project_id?.Value);
        }

        private void SceneManager_onSceneLoaded(object sender, IStudioScene e)
        {
            AddCustomMetadata("sceneId", _sceneManager.activeSceneId?.Value);
        }

        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            AsyncThread.RunOnMainThread(() =>
            {
                RemoveCustomMetadata("sceneId");
            });
        }

        private void AddCustomMetadata(string key, string value)
        {
            if (_userReportMetaData.ContainsKey(key))
            {
                _userReportMetaData[key] = value;
            }
            else
            {
                _userReportMetaData.Add(key, value);
            }

            UpdateCustomMetadata();
        }

        private void RemoveCustomMetadata(string key)
        {
            if (_userReportMetaData.ContainsKey(key))
            {
                _userReportMetaData.Remove(key);
                CrashReportHandler.SetUserMetadata(key, null);
            }

            UpdateCustomMetadata();
        }

        private void UpdateCustomMetadata()
        {
            foreach (var keyPair in _userReportMetaData)
            {
                CrashReportHandler.SetUserMetadata(keyPair.Key, keyPair.Value);
            }
        }
    }
}
