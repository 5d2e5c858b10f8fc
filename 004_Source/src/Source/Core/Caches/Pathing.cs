using Newtonsoft.Json;
using SYBEVAN.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Source.Core.Caches
{
    /// <summary>
    /// Reads and writes values on objects by a dot-separated path of JSON property names. For
    /// example, "items(5).count" picks the element of "items" whose "id" is 5, then its "count".
    /// Only properties marked with JsonProperty can be reached.
    /// </summary>
    public sealed class Pathing
    {
        private const char Separator = '.';
        private const char ArrayTokenLeft = '(';
        private const char ArrayTokenRight = ')';

        /// <summary>
        /// Array elements are matched by their "id" JSON property.
        /// </summary>
        private static readonly string[] IDPath = new string[] { "id" };

        /// <summary>
        /// Maps each type to a lookup from JSON name to property. It is filled lazily by GetTable
        /// and never evicted.
        /// </summary>
        private Dictionary<Type, Dictionary<string, PropertyInfo>> _cachedTypes;
        private ISBMLog _logger;

        public Pathing(ISBMLog logger)
        {
            _logger = logger;
            _cachedTypes = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        }

        /// <summary>
        /// Initialize the json property cache at load time instead of at runtime.
        /// </summary>
        public void InitializePathCache(Type type)
        {
            // Walks nested property and array element types recursively, so later lookups do not
            // log the runtime-build warning.
            GetTable(type, preCache: true);
        }

        /// <summary>
        /// Get a value by path in a given instance using type inference.
        /// </summary>
        /// <typeparam name="T">Type of value to use for inferring the return type</typeparam>
        /// <param name="instance">Object to evaluate path on</param>
        /// <param name="path">Path to use for evaluation</param>
        public T GetValue<T>(object instance, string path)
        {
            // Because the path is split on '.', a JSON name that contains a dot cannot be
            // addressed.
            return GetValue<T>(instance, path.Split(Separator));
        }

        /// <summary>
        /// Get a value by path in a given instance using type inference.
        /// </summary>
        /// <typeparam name="T">Type of value to use for inferring the return type</typeparam>
        /// <param name="instance">Object to evaluate path on</param>
        /// <param name="path">Path to use for evaluation</param>
        public T GetValue<T>(object instance, string[] path)
        {
            return GetToken<T>(instance, path, 0);
        }

        /// <summary>
        /// Set a value by path in a given instance using type inference.
        /// </summary>
        /// <typeparam name="T">Type of value to use for inferring the return type</typeparam>
        /// <param name="instance">Object to evaluate path on</param>
        /// <param name="path">Path to use for evaluation</param>
        public void SetValue<T>(object instance, string path, T value)
        {
            SetValue<T>(instance, path.Split(Separator), value);
        }

        /// <summary>
        /// Set a value by path in a given instance using type inference.
        /// </summary>
        /// <typeparam name="T">Type of value to use for inferring the return type</typeparam>
        /// <param name="instance">Object to evaluate path on</param>
        /// <param name="path">Path to use for evaluation</param>
        /// <param name="value">Value to evaluate</param>
        public void SetValue<T>(object instance, string[] path, T value)
        {
            SetToken<T>(instance, path, 0, value);
        }

        /// <summary>
        /// Parses a path into an array of <see cref="PathToken"/>s.
        /// </summary>
        /// <param name="path">Path to parse</param>
        public PathToken[] Pathify(string path)
        {
            return Pathify(path.Split(Separator));
        }

        /// <summary>
        /// Parses a path into an array of <see cref="PathToken"/>s.
        /// </summary>
        /// <param name="path">Path to parse</param>
        public PathToken[] Pathify(string[] path)
        {
            PathToken[] pathified = new PathToken[path.Length];
            for (int i = 0; i < path.Length; i++)
            {
                pathified[i] = PathifyToken(path[i]);
            }
            return pathified;
        }

        /// <summary>
        /// Parses a single token of a bigger path into a usable <see cref="PathToken"/>.
        /// </summary>
        public PathToken PathifyToken(string token)
        {
            PathToken pathToken = new PathToken();
            if (IsArrayToken(token))
            {
                pathToken.IsArray = true;
                // An id that does not parse as an integer, as in "a(x)", gives Id -1.
                ParseArrayToken(token, out pathToken.Identifier, out pathToken.Id);
            }
            else
            {
                pathToken.Identifier = token;
            }
            return pathToken;
        }

        /// <summary>
        /// Resolves one path segment per call. A null instance or an unknown name at any step logs
        /// an error and returns default(T).
        /// </summary>
        private T GetToken<T>(object instance, string[] path, int index)
        {
            if (instance != null && path != null)
            {
                string node = path[index];
                // if the node is an array piece, delegate.
                if (IsArrayToken(node))
                {
                    string arrayName;
                    int id;
                    ParseArrayToken(node, out arrayName, out id);

                    // Lookup only: a missing element yields default and is never created on a
                    // read.
                    object arrayElement = GetArrayElementByID(instance, arrayName, id, false);

                    // continue on if we successfully found an array element, otherwise exit.
                    if (arrayElement != null)
                    {
                        return index == path.Length - 1 ? (T)arrayElement : GetToken<T>(arrayElement, path, index + 1);
                    }
                    return default;
                }

                Dictionary<string, PropertyInfo> table = GetTable(instance.GetType());

                if (table.ContainsKey(node))
                {
                    PropertyInfo property = table[node];
                    // Array properties must be addressed with the "(id)" form. Naming one as a
                    // plain segment is treated as an error.
                    if (!property.PropertyType.IsArray)
                    {
                        // this is a simple property, just return the value.
                        if (index == path.Length - 1)
                        {
                            // The cast throws if the stored value is not exactly T. For example, a
                            // boxed int cannot be cast to long.
                            return (T)property.GetValue(instance);
                        }
                        // this is another object
                        else
                        {
                            return GetToken<T>(property.GetValue(instance), path, index + 1);
                        }
                    }
                    else
                    {
                        _logger.LogError("Could not parse token [" + node + "] because it wasn't expected to be an array but was: " + property.PropertyType);
                        return default;
                    }
                }
                else
                {
                    _logger.LogError("Could not parse path [" + node + "] in " + instance.GetType());
                    return default;
                }
            }
            else
            {
                _logger.LogError("Could not parse path [" + path + "] in " + instance);
                return default;
            }
        }

        /// <summary>
        /// Works like GetToken, but missing array elements are created. Writing to "items(7).count"
        /// appends an element with id 7 when none exists.
        /// </summary>
        private void SetToken<T>(object instance, string[] path, int index, T value)
        {
            if (instance != null && path != null)
            {
                string node = path[index];
                // if the node is an array piece, delegate.
                if (IsArrayToken(node))
                {
                    string arrayName;
                    int id;
                    ParseArrayToken(node, out arrayName, out id);

                    object arrayElement = GetArrayElementByID(instance, arrayName, id, true);

                    // If no element comes back, the null instance is logged by the next call
                    // rather than here.
                    if (index < path.Length - 1)
                    {
                        SetToken<T>(arrayElement, path, index + 1, value);
                    }
                    else
                    {
                        _logger.LogError("Could not set token [" + node + "] because an array element cannot be assigned directly, path: " + string.Join(".", path));
                    }
                }
                else
                {
                    Dictionary<string, PropertyInfo> table = GetTable(instance.GetType());

                    if (table.ContainsKey(node))
                    {
                        var property = table[node];
                        if (!property.PropertyType.IsArray)
                        {
                            // this is a simple property, set the value.
                            if (index == path.Length - 1)
                            {
                                // Converts the value for int, bool and enum properties, so a long
                                // 3 can set an int. Any other property type needs a value that
                                // already matches.
                                if (property.PropertyType == typeof(int))
                                {
                                    property.SetValue(instance, Convert.ToInt32(value));
                                }
                                else if (property.PropertyType == typeof(bool))
                                {
                                    property.SetValue(instance, Convert.ToBoolean(value));
                                }
                                else if (property.PropertyType.IsEnum)
                                {
                                    property.SetValue(instance, Enum.ToObject(property.PropertyType, value));
                                }
                                else
                                {
                                    property.SetValue(instance, value);
                                }
                            }
                            // this is another object
                            else
                            {
                                SetToken<T>(property.GetValue(instance), path, index + 1, value);
                            }
                        }
                        else
                        {
                            _logger.LogError("Could not parse token [" + node + "] because it wasn't expected to be an array but was: " + property.PropertyType);
                        }
                    }
                    else
                    {
                        _logger.LogError($"Could not parse token [" + node + "] because the property wasn't found in type "
                            + instance.GetType() + ", path: " + string.Join(".", path));
                    }
                }
            }
            else
            {
                _logger.LogError("Could not parse path [" + string.Join(".", path) + "] in " + instance);
            }
        }

        private static bool IsArrayToken(string token)
        {
            // Both parentheses must be present. Their order is not checked.
            return token != null && token.Contains(ArrayTokenLeft) && token.Contains(ArrayTokenRight);
        }

        private static void ParseArrayToken(string token, out string path, out int id)
        {
            // 1. find index of ( and index of ). any text between them is the id.
            // 2. remove the text inside of and including ( )
            int start = -1, middle = -1, end = -1;
            // The last '(' and the last ')' in the token win. Any text after ')' is dropped.
            for (int i = 0; i < token.Length; i++)
            {
                if (token[i] == ArrayTokenLeft)
                {
                    start = i;
                    middle = i + 1;
                }
                else if (token[i] == ArrayTokenRight)
                {
                    end = i;
                }
            }

            if (start != -1 && middle != -1 && end != -1)
            {
                // start of the path to the end of the array
                path = token.Substring(0, start);
                // id of the element
                if (int.TryParse(token.Substring(middle, end - middle), out int foundID))
                {
                    id = foundID;
                }
                else
                {
                    // A non-numeric id becomes -1, which then matches any element whose id is -1.
                    id = -1;
                }
            }
            else
            {
                path = null;
                id = -1;
            }
        }

        public object GetArrayElementByID(object instance, string arrayToken, int id, bool createIfDoesntExist)
        {
            object arrayElement = null;
            if (instance != null)
            {
                Dictionary<string, PropertyInfo> table = GetTable(instance.GetType());

                if (arrayToken != null && table.ContainsKey(arrayToken))
                {
                    PropertyInfo property = table[arrayToken];
                    if (property.PropertyType.IsArray)
                    {
                        // this is an array property, find the element that we're looking for via ("id").
                        Array array = (Array)property.GetValue(instance) ?? Array.CreateInstance(property.PropertyType.GetElementType(), 0);
                        // Linear scan in which the first element with a matching id wins. Null
                        // entries are skipped.
                        for (int i = 0; i < array.Length; i++)
                        {
                            var arrayElementUnderEval = array.GetValue(i);
                            if (arrayElementUnderEval != null)
                            {
                                int elementID = GetValue<int>(arrayElementUnderEval, IDPath);
                                if (elementID == id)
                                {
                                    arrayElement = arrayElementUnderEval;
                                    break;
                                }
                            }
                        }
                        // we didn't find an element with that id, so let's add one.
                        // i wish you could elegantly add to arrays in c#.
                        if (arrayElement == null && createIfDoesntExist)
                        {
                            Type elementType = array.GetType().GetElementType();
                            // Arrays cannot grow, so a copy one element longer replaces the
                            // property value. For example, length 3 becomes 4, with the new
                            // element at index 3.
                            var newArray = Array.CreateInstance(elementType, array.Length + 1);
                            Array.Copy(array, newArray, Math.Min(array.Length, newArray.Length));
                            property.SetValue(instance, newArray);

                            var newElement = Activator.CreateInstance(elementType);
                            // The new element gets the requested id so later lookups find it. The
                            // element type needs a public parameterless constructor.
                            SetValue<int>(newElement, IDPath, id);

                            newArray.SetValue(newElement, newArray.Length - 1);
                            arrayElement = newElement;
                        }
                    }
                    else
                    {
                        _logger.LogError("Could not parse token [" + arrayToken + "] because it was expected to be an array but wasn't: " + property.PropertyType);
                    }
                }
                else
                {
                    _logger.LogError("Could not parse array element [" + id + "] because the array could not be found: " + arrayToken);
                }
            }
            return arrayElement;
        }

        private Dictionary<string, PropertyInfo> GetTable(Type type, bool preCache = false)
        {
            if (_cachedTypes.ContainsKey(type))
            {
                return _cachedTypes[type];
            }
            else
            {
                if (!preCache)
                {
                    // Hitting this path means the type was not reached by InitializePathCache.
                    _logger.LogWarning("A pathing table was built at runtime (all types should be pre-cached at startup): " + type);
                }

                PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                Dictionary<string, PropertyInfo> objectMap = new Dictionary<string, PropertyInfo>();
                // The table is stored before its nested types are built, so a type that refers to
                // itself finds it.
                _cachedTypes[type] = objectMap;
                for (int i = 0; i < properties.Length; i++)
                {
                    PropertyInfo prop = properties[i];
                    var attributes = prop.GetCustomAttributes(false);
                    // Only the exact JsonPropertyAttribute type is recognized; subclasses of it
                    // are ignored.
                    if (attributes.Where(a => a.GetType() == typeof(JsonPropertyAttribute)).FirstOrDefault() is JsonPropertyAttribute jsonProp)
                    {
                        objectMap[jsonProp.PropertyName ?? prop.Name] = prop;
                        var propertyType = prop.PropertyType;
                        if (propertyType.IsArray)
                        {
                            propertyType = propertyType.GetElementType();
                        }
                        // Nested types are cached only during pre-caching. Strings, primitives and
                        // enums never get a table.
                        if (preCache && !propertyType.IsPrimitive && !propertyType.IsEnum && propertyType != typeof(string))
                        {
                            GetTable(propertyType, preCache);
                        }
                    }
                }
                return objectMap;
            }
        }
    }
}
