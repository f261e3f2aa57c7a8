using System;
using System.Linq;
using System.Reflection;
using Shared.Core;

namespace Shared.Extensions
{
    public static class ClassExtensions
    {
        /// <summary>
        /// Executes a function by asserting if the given object is null
        /// </summary>
        /// <typeparam name="T">Generic return type</typeparam>
        /// <param name="instance">Generic object calling this extension</param>
        /// <param name="defaultValueFunc">Expected output in the case where instance is null</param>
        /// <param name="nonNullFunction">Function to execute if the instance is not null</param>
        public static TResult SafeGet<T, TResult>(
            this T instance, Func<T, TResult> nonNullFunction, Func<TResult> defaultValueFunc)
            where T : class
        {
            // When the instance is not null but nonNullFunction is null, the default value
            // function is not used; the result is default(TResult).
            if (instance != null && nonNullFunction != null)
            {
                return nonNullFunction(instance);
            }

            if (instance == null && defaultValueFunc != null)
            {
                return defaultValueFunc();
            }

            return default(TResult);
        }

        /// <summary>
        /// Executes a function by asserting if the given object is null
        /// </summary>
        /// <typeparam name="T">Generic return type</typeparam>
        /// <param name="instance">Generic object calling this extension</param>
        /// <param name="nonNullFunction">Function to execute if the instance is not null</param>
        public static TResult SafeGet<T, TResult>(
            this T instance, Func<T, TResult> nonNullFunction)
            where T : class
        {
            if (instance != null && nonNullFunction != null)
            {
                return nonNullFunction(instance);
            }

            return default(TResult);
        }
        /// <summary>
        /// Copies the values of the source properties to the destination properties
        /// that have the same name (case-insensitive) and the same type.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="source"></param>
        public static TDestination CopyPropertiesFrom<TDestination>(this TDestination destination, object source)
        {
            // If the source has two property names that differ only in case, ToDictionary throws
            // ArgumentException.
            var sourceProperties =
                source
                .GetType()
                .GetProperties()
                .ToDictionary(x => x.Name.ToLower(), x => x);

            // Uses the static type TDestination, not the runtime type, so properties that exist
            // only on a derived runtime type are not copied.
            var targetProperties = typeof(TDestination).GetProperties();
            foreach (var targetProperty in targetProperties)
            {
                var name = targetProperty.Name.ToLower();
                if (sourceProperties.ContainsKey(name))
                {
                    var sourceProperty = sourceProperties[name];
                    // The types must match exactly; assignable or nullable variants are skipped.
                    if (targetProperty.PropertyType == sourceProperty.PropertyType && targetProperty.CanWrite)
                    {
                        targetProperty.SetValue(destination, sourceProperty.GetValue(source, null), null);
                    }
                }
            }

            return destination;
        }

        public static object GetValueByPropertyName<T>(this object obj, string property)
        {
            // DeclaredOnly means properties inherited by T are not found and go to the
            // debug-exception branch.
            var objectClassInfo = typeof(T).GetProperty(
                property,
                BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);

            if (objectClassInfo != null)
            {
                return objectClassInfo.GetValue(obj, null);
            }
            else
            {
                ExceptionAgregator.RaiseDebugException($"PropertyInfo fails for \"{property}\" property");
                return null;
            }
        }
        /// <summary>
        /// Gets the expected value by its name - improved but more error-prone
        /// </summary>
        /// <typeparam name="T">Expected type value - the compiler will throwan InvalidCastException
        /// in case the type mismatched</typeparam>
        /// <param name="obj">instance</param>
        /// <param name="propertyName">Name of the property as a string</param>
        /// <returns></returns>
        public static T GetValueByName<T>(this object obj, string propertyName)
        {
            // A type mismatch in the cast throws InvalidCastException; a missing property returns
            // default(T). GetProperty throws AmbiguousMatchException when overloads exist.
            var propertyInfo = obj.GetType().GetProperty(propertyName);
            if (propertyInfo != null)
            {
                return (T)propertyInfo.GetValue(obj, null);
            }
           
            return default(T);
        }
        #region Set value by property name

        /// <summary>
        /// Sets the corresponding value to the instance using its property name.
        /// Not guaranteeing about the value being set.
        /// in case of mismatch it fails and an exception is thrown
        /// </summary>
        /// <typeparam name="T">Generic type for expected input</typeparam>
        /// <param name="obj">instance object</param>
        /// <param name="propertyName">name of the property</param>
        /// <param name="value">value being input</param>
        public static void SetValueByName<T>(this object obj, string propertyName, object value)
        {
            // Looks the property up on T, so a property hidden on the runtime type can be set
            // through its base type.
            obj.SetValueByName(typeof(T), propertyName, value);
        }
        /// <summary>
        /// Sets the corresponding value to the instance using its property name.
        /// Not guaranteeing about the value being set.
        /// in case of mismatch it fails and an exception is thrown
        /// </summary>
        /// <param name="obj">instance</param>
        /// <param name="propertyName">name of the property</param>
        /// <param name="value">value being input</param>
        public static void SetValueByName(this object obj, string propertyName, object value)
        {
            obj.SetValueByName(obj.GetType(), propertyName, value);
        }

        private static void SetValueByName(this object obj, Type objType, string propertyName, object value)
        {
            var propertyInfo = objType.GetProperty(propertyName);
            if (propertyInfo != null)
            {
                propertyInfo.SetValue(obj, value, null);
                return;
            }

            // Fallback for properties GetProperty cannot resolve directly, such as indexers or
            // ambiguous matches; a failure is only reported, not thrown.
            try
            {
                objType.InvokeMember(
                        propertyName,
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty,
                        Type.DefaultBinder, obj, new object[] { value });
            }
            catch(Exception)
            {
                ExceptionAgregator.RaiseDebugException($"PropertyInfo fails for \"{propertyName}\" property");
            }
        }

        #endregion
    }
}
