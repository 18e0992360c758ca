/*
 * Shows this panel as a darkening overlay while any of up to four shared UI states is active:
 * actor profile editing, recording, calibration, or at least one running progressor. Awake
 * subscribes to the chosen value-changed events on the shared StudioUIManager.uiContextManager,
 * and OnDestroy removes the same set. Start can hide the panel right away, but the subscriptions
 * stay in place while it is inactive, so the handlers can show it again. Every handler sets the
 * active state from its own latest value, so when states overlap the most recent notification
 * decides. For example, if recording stops while loading is still running, the panel is hidden.
 */
using UnityEngine;
using Studio.Scripts.Jalvorix.UI;

namespace Assets.Studio2.Scripts.UI
{
    public class PanelBlockerDuringStates : MonoBehaviour
    {    
        [SerializeField]
        private UnityEngine.UI.Image panelImage;
        
        /// <summary>
        /// Recording and calibration are off by default, while actor profile and loading screen
        /// default to on.
        /// </summary>
        [SerializeField]
        private bool darkenOnRecording;
        [SerializeField]
        private bool darkenOnCalibration;
        
        [SerializeField]
        private bool disableAtStart = true;
        

        [Header("States to darken the panel")]
        [SerializeField]
        private bool darkenOnActorProfileIsOn = true;
        
        [SerializeField]
        private bool darkenOnLoadingScreen = true;
                    
        /// <summary>
        /// The flags are read again in OnDestroy to choose which handlers to remove, so they must
        /// keep their values between Awake and OnDestroy or a subscription will be left behind.
        /// </summary>
        private void Awake()
        {
            if(darkenOnActorProfileIsOn)
            {
                StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;
            }
            
            if(darkenOnRecording)
            {
                StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;
            }
            
            if(darkenOnCalibration)
            {
                StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
            }

            if(darkenOnLoadingScreen)
            {
                StudioUIManager.uiContextManager.totalCurrentlyActiveProgressors.onValueChanged += TotalCurrentlyActiveProgressors_onValueChanged;
            }
        }

        void Start()
        {
            if(disableAtStart)
            {
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if(darkenOnActorProfileIsOn)
            {
                StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;
            }
            
            if(darkenOnRecording)
            {
                StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;
            }
            
            if(darkenOnCalibration)
            {
                StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
            }

            if(darkenOnLoadingScreen)
            {
                StudioUIManager.uiContextManager.totalCurrentlyActiveProgressors.onValueChanged -= TotalCurrentlyActiveProgressors_onValueChanged;
            }
        }

        private void IsActorProfileEditActive_onValueChanged(object sender, bool e)
        {
            gameObject.SetActive(e);
        }

        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            gameObject.SetActive(isRecording);
        }
        
        private void IsCalibrationInProgress_onValueChanged(object sender, bool e)
        {
            gameObject.SetActive(e);
        }
        
        private void TotalCurrentlyActiveProgressors_onValueChanged(object sender, int newTotalNumberOfActiveProgressors)
        {
            // Any nonzero count shows the panel, so 2 gives visible and 0 gives hidden.
            var isVisible = newTotalNumberOfActiveProgressors != 0;
            gameObject.SetActive(isVisible);
        }
    }
}
