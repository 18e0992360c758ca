/*
 * Deletes the selected graph keys via the assigned manager whenever Delete is pressed.
 */
namespace Assets.Studio2.Scripts.Views.GraphView.UI.GraphViewMainPanel
{
	using UnityEngine;
	public class GraphKeyDeleteHandler : MonoBehaviour
	{
		[SerializeField]
		private GraphElementsManager graphElementsManager;

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Delete))
			{
				// Skipped while the application is unfocused.
				if (Application.isFocused)
				{
					graphElementsManager.DeleteSelectedKeys();
				}
			}
		}
	}
}
