/*
 * Binds a method to the object it runs on so the formatter can call it with a flat argument array.
 * FromMethod records where a params parameter sits, and Invoke regroups the trailing arguments
 * into one array at that position.
 */
using System;
using System.Reflection;

namespace Genesis.Localization
{
    public class FunctionDescriptor
    {
        protected MethodInfo _method;
        protected object _target;
        /// <summary>
        /// Index of the params parameter, or -1 when the method has none.
        /// </summary>
        protected int _paramsIndex;
        #region Properties

        public MethodInfo Method
        {
            get { return _method; }
            set { _method = value; }
        }
        public object Target
        {
            get { return _target; }
            set { _target = value; }
        }

        #endregion

        #region Construction

        private FunctionDescriptor()
        {
            _paramsIndex = -1;
        }

        #endregion

        #region Methods

        public virtual object Invoke(object[] parameters)
        {
            if (_paramsIndex >= 0)
            {
                // Example: for Plural(Int32 count, params Object[] forms) the index is 1, so {3,
                // "a", "b"} becomes {3, {"a", "b"}}; the packed array is always an Object[].
                var args = new object[_paramsIndex + 1];
                var paramsArray = new object[parameters.Length - _paramsIndex];
                Array.Copy(parameters, 0, args, 0, _paramsIndex);
                Array.Copy(parameters, _paramsIndex, paramsArray, 0, paramsArray.Length);
                args[_paramsIndex] = paramsArray;
                return _method.Invoke(_target, args);
            }
            else
            {
                return _method.Invoke(_target, parameters);
            }
        }

        public static FunctionDescriptor FromMethod(MethodInfo method, object target)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            var fd = new FunctionDescriptor
                         {
                             _method = method,
                             _target = target
                         };
            var paramArrayType = typeof(ParamArrayAttribute);
            var i = 0;
            // Parameters are walked in order and the first one carrying ParamArrayAttribute is
            // taken.
            foreach (var p in method.GetParameters())
            {
                if (p.GetCustomAttributes(paramArrayType, false).Length > 0)
                {
                    fd._paramsIndex = i;
                    break;
                }
                i++;
            }

            return fd;
        }

        #endregion
    }
}
