using System;

namespace ConductorConnect
{
    public static class Assert
    {
        /* <summary>Throws an ArgumentNullException if the specified
            value is null.</summary>
            <param name="paramName">The name of the parameter</param>
            <param name="param">The param to be checked for null</param> */
        public static void ParamIsNotNull(string paramName, object param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void ParamIsNotNull(object param)
        {
            // A string argument is rejected when empty as well as when null; other objects are
            // rejected only when null. No parameter name is given.
            if (param == null || (param is string
                && string.IsNullOrEmpty((string)param)))
            {
                throw new ArgumentNullException();
            }
        }

        /* <summary>Throws an ArgumentException if the specifed condition
        is false.</summary>
        <param name="paramName">The name of the parameter</param>
        <param name="condition">The condition to assert</param> */
        public static void IsTrue(bool condition)
        {
            // This delegates with an empty parameter name, so the exception names no parameter.
            Assert.IsTrue(string.Empty, condition);
        }
        public static void IsTrue(string paramName, bool condition)
        {
            if (!condition)
            {
                // The exception message is "Condition false", with paramName attached.
                throw new ArgumentException("Condition false", paramName);
            }
        }

        /* <summary>Throws an ArgumentException if the specifed condition
        is true.</summary>
        <param name="paramName">The name of the parameter</param>
        <param name="condition">The condition to assert</param> */
        public static void IsFalse(bool condition)
        {
            Assert.IsFalse(string.Empty, condition);
        }
        public static void IsFalse(string paramName, bool condition)
        {
            if (condition)
            {
                throw new ArgumentException("Condition true", paramName);
            }
        }
    }
}
