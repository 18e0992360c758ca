/*
 * Declares the settings panel's contract: the presenter pushes a full StudioSettingsOptions
 * snapshot, single setting changes, the available Golem port numbers and error text into the view.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using System;
using System.Collections.Generic;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
	
	public interface IStudioSettingsView : IView<IStudioSettingsView, IStudioSettingsPresenter>
	{
		public void UpdateData( StudioSettingsOptions settings );
		public void ShowErrorMessage( string ErrorMessage );
		public void UpdateGolemPorts( List<int> ports );
		/// <summary>
		/// UpdateSetting is overloaded on the value type. An enum value binds to the Enum overload,
		/// and boolean values go through UpdateToggle instead.
		/// </summary>
		public void UpdateSetting( StudioSettingsEnum settingsEnum, int port );
		public void UpdateToggle( StudioSettingsEnum setting, bool newValue );
		public void UpdateSetting( StudioSettingsEnum setting, float newValue );
		public void UpdateSetting( StudioSettingsEnum setting, string newValue );
		public void UpdateSetting( StudioSettingsEnum setting, Enum newValue );
	}
}
