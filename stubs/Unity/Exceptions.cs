// Stands in for UnityEngine's MissingComponentException and MissingReferenceException, thrown when a component
// or a referenced object that the code needs is not there.
namespace UnityEngine
{
    public class MissingComponentException : UnityException
    {
        public MissingComponentException(string message) : base(message) { }
    }

    public class MissingReferenceException : UnityException
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
