/*
 * Gives business methods an optional hook into a separate client assembly so that it can rewrite
 * their results. A lazily created singleton loads that assembly once, and only if a module named
 * BusinessClient is already loaded in the app domain. The loaded assembly is kept in a static
 * field. InvokeClientPostProcess reads that field to find a static generic method with the
 * caller's method name, on a type named after the caller's declaring type, and passes the result
 * through it. Argument errors reach the caller; other failures are logged and the unchanged object
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using kernel;

namespace Business
{
    public class BusinessCommonClient
    {
        private static BusinessCommonClient _client = null;
        private static readonly object _syncRoot = new object();
        private static Assembly assembly = null;
        /// <summary>
        /// return singelton object;
        /// </summary>
        public static BusinessCommonClient Instance
        {
            get
            {
                // Double-checked lock: the outer test skips locking once the instance exists, and
                // the inner test stops two threads that both saw null from each building one.
                if (_client == null)
                    lock (_syncRoot)
                    {
                        if (_client == null)
                            _client = new BusinessCommonClient();
                    }
                return _client;
            }
        }
        /// <summary>
        /// constructor, loads the client assembly when it is present;
        /// </summary>
        public BusinessCommonClient()
        {
            try
            {
                // Compares manifest module names with ".dll" removed, so "BusinessClient.dll"
                // matches; if no such module is loaded, assembly stays null and every post-process
                // call returns its input unchanged.
                if (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(c => c.ManifestModule?.Name?.Replace(".dll", "") == "BusinessClient") != null)
                {
                    assembly = Assembly.Load(CfgVar.BUSINESSCLIENT_DLL);
                }
            }
            catch (Exception e)
            {
                BusinessElmah.Log(e, "Error while loading assembly BusinessClient");
            }
        }

        /// <summary>
        /// call post processor of business method 
        /// </summary>
        public T InvokeClientPostProcess<T>(
            System.Reflection.MethodBase methodBase,
            T _object,
            List<object> clientObject = null)
        {
            try
            {
                if (assembly != null)
                {
                    // For a caller declared in BusinessConsumer, this looks up the type
                    // "<BUSINESSCLIENT_DLL>.BusinessConsumer_PostProcess".
                    string strType = CfgVar.BUSINESSCLIENT_DLL + "." + methodBase.DeclaringType.Name + "_PostProcess";
                    Type _type = assembly.GetType(strType);
                    if (_type != null)
                    {
                        MethodInfo _member = _type.GetMethod(methodBase.Name);
                        if (_member != null)
                        {
                            MethodInfo _generic = _member.MakeGenericMethod(typeof(T));
                            if (_generic != null)
                            {
                                if (clientObject == null)
                                    clientObject = new List<object>();
                                // The object goes in at index 0, so the caller's list [a, b]
                                // becomes [_object, a, b]; this changes the list that was passed
                                // in.
                                clientObject.Insert(0, _object);
                                // Invoke gets a null target, so the matched method has to be
                                // static.
                                _object = (T)_generic.Invoke(null, clientObject.ToArray());
                            }
                        }
                    }
                }
            }
            catch (ArgumentException argException)
            {
                throw argException;
            }
            catch (Exception e)
            {
                BusinessElmah.Log(e, "Error trying invoke post process client method");
            }
            return _object;
        }
    }
}
