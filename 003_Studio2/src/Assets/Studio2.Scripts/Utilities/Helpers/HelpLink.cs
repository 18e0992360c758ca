/*
 * Stores which help article a UI element points to, along with its prompt and link captions, and
 * opens that article through UiUtilities.OpenArticle when asked.
 */
namespace Assets.Studio2.Scripts.UI
{
    using global::Studio2.Scripts.Utilities;
    using UnityEngine;

    public class HelpLink : SerializedPropertyBase
    {
        [Header("Choose help article")]
        [SerializeField]
        HelpArticles helpArticle;

        [SerializeField]
        private string _helpText = "Need help?";

        [SerializeField]
        private string _linkText = "Read our guide";

        /// <summary>
        /// Replaces the serialized article at runtime, and the next OpenHelpArticleURL call uses
        /// it.
        /// </summary>
        public void SetHelpArticle(HelpArticles article)
        {
            helpArticle = article;
        }

        public void OpenHelpArticleURL()
        {
            UiUtilities.OpenArticle(helpArticle);
        }

        public string HelpText => _helpText;
        public string LinkText => _linkText;
    }
}
