/*
 * Plays back a World's animation through a WorldAnimatorController that Bind creates, one
 * controller for each bind. After every transport call the controller's isPlaying is copied into
 * isAnimationPlaying, so that variable tracks the controller rather than the requested action. The
 * controller's time updates are re-raised as its normalized time, and a looping event is raised
 * whenever the looping state is set. Bind must run before any other call, because the other
 * methods dereference the controller without a null check.
 */
using System;
using EntityTypes;
using Entities.Animator;
using Entities.Persistence;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public class EntitiesPlayback : MonoBehaviour
    {
        /// <summary>
        /// Set only from the controller's isPlaying, or to false when no controller exists yet.
        /// </summary>
        public EventVariable<bool> isAnimationPlaying;

        WorldAnimatorController _controller;

        public event EventHandler<float> onPlaybackNormalizedTimeUpdated;
        public event EventHandler<bool> onPlaybackLoopingStateChanged;
        
        void OnDestroy()
        {
            if (_controller != null)
            {
                _controller.onTimeUpdated -= Controller_OnTimeUpdated;
                _controller.Dispose();
            }
        }

        /// <summary>
        /// Sets a world to be playback by our animator
        /// </summary>
        /// <param name="world">The world we'll be playing back</param>
        public void Bind(World world)
        {
            // A playing controller is stopped before it is replaced, and its time handler is
            // detached below so it raises nothing further here.
            if (_controller != null && _controller.isPlaying)
                Stop();
            
            isAnimationPlaying.Value = _controller?.isPlaying ?? false;

            if (_controller != null)
                _controller.onTimeUpdated -= Controller_OnTimeUpdated;
            
            // A fresh controller is created on every bind, even when the same World is bound
            // again.
            _controller = new WorldAnimatorController(world, false);
            
            // Each new controller starts with looping on, which also raises
            // onPlaybackLoopingStateChanged with true, and with idling updates off.
            SetPlaybackLoopingState(true);
            
            _controller.isIdlingUpdate = false;
            
            _controller.onTimeUpdated += Controller_OnTimeUpdated;
            
            if (isAnimationPlaying)
                Play();

            isAnimationPlaying.Value = _controller.isPlaying;
        }
        

        public void PlayFromStart()
        {
            // These seeks pass pipeDataAtTarget as false; minTime is the controller's start, so
            // this restarts from the beginning.
            _controller.GoTo(_controller.minTime, pipeDataAtTarget: false);
            Play();
        }

        public void Play(TimeLong startTime)
        {
            _controller.GoTo(startTime, pipeDataAtTarget: false);
            Play();
        }

        public void PlayFromNormalizedTime(float normalizedTimeToPlay)
        {
            GoToNormalizedTime(normalizedTimeToPlay);
            Play();
        }
        
        public void GoToNormalizedTime(float normalizedTimeToGoTo)
        {
            _controller.GoToNormalizedTime(normalizedTimeToGoTo);
        }
        
        public void Play()
        {
            _controller.Play();
            isAnimationPlaying.Value = _controller.isPlaying;
        }

        public void Pause()
        {
            _controller.Pause();
            isAnimationPlaying.Value = _controller.isPlaying; 
        }

        public void Stop()
        {
            _controller.StopPlayback();
            isAnimationPlaying.Value = _controller.isPlaying;
        }

        public void SetIdlingUpdateState(bool state)
        {
            _controller.isIdlingUpdate = state;
        }
        
        // Playback Looping
        public bool GetPlaybackLoopingState()
        {
            return _controller.isLooping;
        }
        
        public void SetPlaybackLoopingState(bool loopingStateToSet)
        {
            _controller.SetLoop(loopingStateToSet);
            onPlaybackLoopingStateChanged?.Invoke(this, loopingStateToSet);
        }
        
        // Playback Time
        public TimeLong GetCurrentPlayingTime()
        {
            return _controller.currentTime;
        }
        
        /// <summary>
        /// The event args are ignored; listeners receive the controller's normalizedTime as read at
        /// the moment of the update.
        /// </summary>
        void Controller_OnTimeUpdated(object sender, TimeUpdateEventArgs args)
        {
            onPlaybackNormalizedTimeUpdated?.Invoke(this, _controller.normalizedTime);
        }
    }
}
