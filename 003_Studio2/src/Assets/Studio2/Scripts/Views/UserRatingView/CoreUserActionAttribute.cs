/*
 * Attribute that marks a UserRatingActions field as a core user action.
 */
using System;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{ 
    public class CoreUserActionAttribute : Attribute
    {
        public bool IsCoreUserAction => true;
    }
}
