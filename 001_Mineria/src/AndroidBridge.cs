/*
 * Forwards calls from game code to static methods of a Java plugin class through Unity's JNI
 * wrappers, and takes every Java class name, method name and signature from StringTable. On
 * Android the constructor caches the Unity player class, its current activity, the application
 * context and the plugin class; on other platforms all four stay null. Most public methods are
 * thin wrappers that pass the context, the activity or neither, followed by their own arguments.
 * Dictionary arguments are first turned into Java map objects by BuildJavaMap, which allows one
 * level of nesting, or by BuildFlatJavaMap, which allows none; SendJsonPayload sends a JSON string
 * instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using HSMiniJSON;

public sealed class AndroidBridge
{
    /// <summary>
    /// Read only in the constructor, to fetch the current activity from one of its static fields.
    /// </summary>
    private AndroidJavaClass unityPlayerClass;

    /// <summary>
    /// Passed as the first or last argument by the plugin calls that need the activity rather than
    /// the context.
    /// </summary>
    private AndroidJavaObject currentActivity;

    /// <summary>
    /// Obtained from the activity; TrackEvent and Flush pass it as their first argument.
    /// </summary>
    private AndroidJavaObject applicationContext;

    /// <summary>
    /// Every CallPlugin call invokes a static method on this class, so it must be set before any
    /// public method runs.
    /// </summary>
    private AndroidJavaObject pluginClass;

    public AndroidBridge()
    {
        // Off Android no JNI objects are created, and the fields keep their default null.
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        this.unityPlayerClass = new AndroidJavaClass(StringTable.Get2(1990694093));
        this.currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>(StringTable.Get2(1990694114));
        this.applicationContext = currentActivity.Call<AndroidJavaObject>(StringTable.Get2(1990694024), new object[0]);
        this.pluginClass = new AndroidJavaClass(StringTable.Get2(1990694045));
    }

    /// <summary>
    /// Returns a new Java map object, or an empty one when parameters is null. Entries with null
    /// values are dropped. A value equal to either of two table strings becomes a Java object built
    /// from one of two texts. A value whose runtime type name equals a table entry is wrapped in
    /// the same Java class used for keys. The value under one particular key must be a
    /// Dictionary&lt;string, object&gt; and becomes a nested map. Entries that match none of these
    /// leave their value slot null and are not put.
    /// </summary>
    private AndroidJavaObject BuildJavaMap(Dictionary<string, object> parameters)
    {
        object[] array;
        AndroidJavaObject hashMap = new AndroidJavaObject(StringTable.Get2(1990694075), new object[0]);
        if (parameters != null)
        {
            // Filtering out nulls first lets the later branches call Equals and GetType on values
            // without null checks.
            Dictionary<string, object> filtered = parameters
                .Where(pair => pair.Value != null)
                .ToDictionary(pair => pair.Key, pair => pair.Value);
            // The putMethod ID is looked up once per map from a table name and signature, then
            // reused for every entry through raw JNI calls.
            IntPtr putMethod = AndroidJNIHelper.GetMethodID(hashMap.GetRawClass(), StringTable.Get2(1990693955), StringTable.Get2(1990693981));
            // One argument array is reused for all entries: slot 0 holds the key and slot 1 the
            // value. Slot 1 is reset on each pass, so a previous entry's value is never put under
            // a new key.
            array = new object[2]
            {
                null,
                null
            };
            foreach (KeyValuePair<string, object> keyValuePair in filtered)
            {
                // The using block disposes the key wrapper at the end of each iteration, after the
                // raw put call has already received it.
                using (AndroidJavaObject keyObject = new AndroidJavaObject(StringTable.Get2(1990693916), keyValuePair.Key))
                {
                    array[0] = keyObject;
                    array[1] = null;
                    if (keyValuePair.Value != null && keyValuePair.Value.Equals(StringTable.Get2(1990693923)) || keyValuePair.Value.Equals(StringTable.Get2(1990693949)))
                    {
                        // The constructor text depends on which string matched: a value equal to
                        // the first string picks one text, and a value equal to the second picks
                        // the other.
                        string boolText = (!keyValuePair.Value.Equals(StringTable.Get2(1990693923))) ? StringTable.Get2(1990694210) : StringTable.Get2(1990694238);
                        array[1] = new AndroidJavaObject(StringTable.Get2(1990693942), new object[]
                        {
                            boolText
                        });
                    }
                    else if (keyValuePair.Value != null)
                    {
                        // The test compares type names as strings, so a value qualifies only when
                        // GetType().ToString() equals the table entry exactly.
                        if (keyValuePair.Value.GetType().ToString() == StringTable.Get2(1990694878))
                        {
                            array[1] = new AndroidJavaObject(StringTable.Get2(1990693916), new object[]
                            {
                                keyValuePair.Value
                            });
                        }
                        else if (keyValuePair.Key == StringTable.Get2(1990694882))
                        {
                            // This cast is a precondition: any value under this key that is not a
                            // Dictionary<string, object> throws InvalidCastException.
                            Dictionary<string, object> dictionary = (Dictionary<string, object>)keyValuePair.Value;
                            // The nested map is built like the outer one, with its own put method
                            // ID and reused argument pair.
                            AndroidJavaObject nestedMap = new AndroidJavaObject(StringTable.Get2(1990694075), new object[0]);
                            IntPtr nestedPutMethod = AndroidJNIHelper.GetMethodID(nestedMap.GetRawClass(), StringTable.Get2(1990693955), StringTable.Get2(1990693981));
                            object[] nestedArgs = new object[2]
                            {
                                null,
                                null
                            };
                            // Null values are skipped in the nested level too.
                            foreach (KeyValuePair<string, object> current in dictionary.Where(pair => pair.Value != null))
                            {
                                nestedArgs[0] = new AndroidJavaObject(StringTable.Get2(1990693916), current.Key);
                                nestedArgs[1] = null;
                                if (current.Value.GetType().ToString() == StringTable.Get2(1990694878))
                                {
                                    nestedArgs[1] = new AndroidJavaObject(StringTable.Get2(1990693916), current.Value);
                                }
                                else if (current.Key == StringTable.Get2(1990694795) && current.Value.GetType().ToString() == StringTable.Get2(1990694809))
                                {
                                    // This cast is reached only after the type-name check above
                                    // has passed.
                                    string[] values = (string[])current.Value;
                                    // The list starts empty, and each string is appended with a
                                    // raw JNI call whose boolean result is ignored.
                                    AndroidJavaObject javaList = new AndroidJavaObject(StringTable.Get2(1990694831), new object[0]);
                                    IntPtr addMethod = AndroidJNIHelper.GetMethodID(javaList.GetRawClass(), StringTable.Get2(1990694729), StringTable.Get2(1990694723));
                                    object[] addArgs = new object[1]
                                    {
                                        null
                                    };
                                    foreach (string text in values)
                                    {
                                        // Null elements are skipped, so the list can be shorter
                                        // than the array; an empty array gives an empty list.
                                        if (text != null)
                                        {
                                            addArgs[0] = new AndroidJavaObject(StringTable.Get2(1990693916), text);
                                            AndroidJNI.CallBooleanMethod(javaList.GetRawObject(), addMethod, AndroidJNIHelper.CreateJNIArgArray(addArgs));
                                        }
                                    }
                                    // What gets stored is a new object of the list class,
                                    // constructed from javaList, rather than javaList itself.
                                    nestedArgs[1] = new AndroidJavaObject(StringTable.Get2(1990694831), new object[]
                                    {
                                        javaList
                                    });
                                }
                                // Nested entries that matched no branch are left out of the nested
                                // map.
                                if (nestedArgs[1] != null)
                                {
                                    AndroidJNI.CallObjectMethod(nestedMap.GetRawObject(), nestedPutMethod, AndroidJNIHelper.CreateJNIArgArray(nestedArgs));
                                }
                            }
                            // The outer value is likewise a new object of the map class,
                            // constructed from nestedMap.
                            array[1] = new AndroidJavaObject(StringTable.Get2(1990694075), new object[]
                            {
                                nestedMap
                            });
                        }
                    }
                    // Outer entries whose value matched no branch are not put.
                    if (array[1] != null)
                    {
                        AndroidJNI.CallObjectMethod(hashMap.GetRawObject(), putMethod, AndroidJNIHelper.CreateJNIArgArray(array));
                    }
                }
            }
        }
        // The map is not disposed here; every caller passes it straight into a plugin call.
        return hashMap;
    }

    /// <summary>
    /// Builds a map with the same conversions as BuildJavaMap but without the nested-dictionary
    /// branch. Here the two-string flag test applies only to values that pass the type-name check;
    /// other such values are wrapped as strings, a string[] under the special key becomes a list,
    /// and all other types are dropped. Null input gives an empty map, which is logged before it is
    /// returned.
    /// </summary>
    private AndroidJavaObject BuildFlatJavaMap(Dictionary<string, object> a)
    {
        object[] array;
        AndroidJavaObject hashMap = new AndroidJavaObject(StringTable.Get2(1990694075), new object[0]);
        if (a != null)
        {
            IntPtr putMethod = AndroidJNIHelper.GetMethodID(hashMap.GetRawClass(), StringTable.Get2(1990693955), StringTable.Get2(1990693981));
            array = new object[2]
            {
                null,
                null
            };
            foreach (KeyValuePair<string, object> current in a.Where(pair => pair.Value != null))
            {
                array[0] = new AndroidJavaObject(StringTable.Get2(1990693916), current.Key);
                array[1] = null;
                // This check comes before the flag comparison, whereas BuildJavaMap tests the flag
                // strings on values of any type.
                if (current.Value.GetType().ToString() == StringTable.Get2(1990694878))
                {
                    if (current.Value != null && current.Value.Equals(StringTable.Get2(1990693923)) || current.Value.Equals(StringTable.Get2(1990693949)))
                    {
                        string boolText = (!current.Value.Equals(StringTable.Get2(1990693923))) ? StringTable.Get2(1990694210) : StringTable.Get2(1990694238);
                        array[1] = new AndroidJavaObject(StringTable.Get2(1990693942), new object[]
                        {
                            boolText
                        });
                    }
                    else
                    {
                        array[1] = new AndroidJavaObject(StringTable.Get2(1990693916), new object[]
                        {
                            current.Value
                        });
                    }
                }
                else if (current.Key == StringTable.Get2(1990694795) && current.Value.GetType().ToString() == StringTable.Get2(1990694809))
                {
                    // The conversion matches the nested string[] branch of BuildJavaMap: null
                    // elements are skipped, and a new list-class object constructed from javaList
                    // is stored.
                    string[] values = (string[])current.Value;
                    AndroidJavaObject javaList = new AndroidJavaObject(StringTable.Get2(1990694831), new object[0]);
                    IntPtr addMethod = AndroidJNIHelper.GetMethodID(javaList.GetRawClass(), StringTable.Get2(1990694729), StringTable.Get2(1990694723));
                    object[] addArgs = new object[1]
                    {
                        null
                    };
                    foreach (string text in values)
                    {
                        if (text != null)
                        {
                            addArgs[0] = new AndroidJavaObject(StringTable.Get2(1990693916), text);
                            AndroidJNI.CallBooleanMethod(javaList.GetRawObject(), addMethod, AndroidJNIHelper.CreateJNIArgArray(addArgs));
                        }
                    }
                    array[1] = new AndroidJavaObject(StringTable.Get2(1990694831), new object[]
                    {
                        javaList
                    });
                }
                if (array[1] != null)
                {
                    AndroidJNI.CallObjectMethod(hashMap.GetRawObject(), putMethod, AndroidJNIHelper.CreateJNIArgArray(array));
                }
            }
        }
        Debug.Log(StringTable.Get2(1990694767) + hashMap);
        return hashMap;
    }

    /// <summary>
    /// Every public method funnels through here, and CallStatic marshals args in order, so their
    /// number, order and types must match the Java static method.
    /// </summary>
    private void CallPlugin(string method, object[] args)
    {
        this.pluginClass.CallStatic(method, args);
    }

    /// <summary>
    /// The no-argument overload passes an empty array to CallStatic.
    /// </summary>
    private void CallPlugin(string method)
    {
        this.pluginClass.CallStatic(method, new object[0]);
    }

    /// <summary>
    /// The string dictionary is copied into an object dictionary because BuildJavaMap accepts only
    /// Dictionary&lt;string, object&gt;. A null parameters makes the foreach throw, and the copy
    /// never hits duplicate keys because its source is itself a dictionary.
    /// </summary>
    public void TrackEvent(string name, string category, string label, Dictionary<string, string> parameters)
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        foreach (KeyValuePair<string, string> current in parameters)
        {
            dictionary.Add(current.Key, current.Value);
        }
        this.CallPlugin(StringTable.Get2(1990694670), new object[]
        {
            this.applicationContext,
            name,
            category,
            label,
            this.BuildJavaMap(dictionary)
        });
    }

    public void Flush()
    {
        this.CallPlugin(StringTable.Get2(1990694670), new object[]
        {
            this.applicationContext
        });
    }

    /// <summary>
    /// Returns the int produced by the static Java method, which receives the boolean as its single
    /// argument.
    /// </summary>
    public int ReadFlag(bool a)
    {
        return this.pluginClass.CallStatic<int>(StringTable.Get2(1990694684), new object[]
        {
            a
        });
    }

    public void SetUserProperty(string a, string b)
    {
        this.CallPlugin(StringTable.Get2(1990694695), new object[]
        {
            a,
            b
        });
    }

    public void SetUserId(string a)
    {
        this.CallPlugin(StringTable.Get2(1990694605), new object[]
        {
            a
        });
    }

    /// <summary>
    /// Passes the activity rather than the application context, followed by the name.
    /// </summary>
    public void SetActivityName(string a)
    {
        this.CallPlugin(StringTable.Get2(1990694613), new object[]
        {
            this.currentActivity,
            a
        });
    }

    public void TrackScreen(string a)
    {
        this.CallPlugin(StringTable.Get2(1990694655), new object[]
        {
            a
        });
    }

    public void ClearSession()
    {
        this.CallPlugin(StringTable.Get2(1990694533));
    }

    public void TrackPurchase(string a, string b, string c)
    {
        this.CallPlugin(StringTable.Get2(1990694572), new object[]
        {
            a,
            b,
            c
        });
    }

    public void Pause()
    {
        this.CallPlugin(StringTable.Get2(1990694584));
    }

    /// <summary>
    /// SendMap, SendEventWithParams, SendScreenWithParams and SendPayload all send the activity
    /// plus a BuildJavaMap result, so a null dictionary arrives as an empty map.
    /// </summary>
    public void SendMap(Dictionary<string, object> a)
    {
        this.CallPlugin(StringTable.Get2(1990694581), new object[]
        {
            this.currentActivity,
            this.BuildJavaMap(a)
        });
    }

    public void SendEventWithParams(string a, Dictionary<string, object> b)
    {
        this.CallPlugin(StringTable.Get2(1990694492), new object[]
        {
            this.currentActivity,
            a,
            this.BuildJavaMap(b)
        });
    }

    public void SendScreenWithParams(string a, Dictionary<string, object> b)
    {
        this.CallPlugin(StringTable.Get2(1990694497), new object[]
        {
            this.currentActivity,
            a,
            this.BuildJavaMap(b)
        });
    }

    public void SendPayload(Dictionary<string, object> a)
    {
        this.CallPlugin(StringTable.Get2(1990694517), new object[]
        {
            this.currentActivity,
            this.BuildJavaMap(a)
        });
    }

    public void Resume()
    {
        this.CallPlugin(StringTable.Get2(1990694581));
    }

    public void SendEvent(string a)
    {
        this.CallPlugin(StringTable.Get2(1990694492), new object[]
        {
            a
        });
    }

    public void SendScreen(string a)
    {
        this.CallPlugin(StringTable.Get2(1990694497), new object[]
        {
            a
        });
    }

    public void Refresh()
    {
        this.CallPlugin(StringTable.Get2(1990694517));
    }

    /// <summary>
    /// Uses the flat conversion, so nested dictionaries in the argument are dropped.
    /// </summary>
    public void SendNotification(Dictionary<string, object> a)
    {
        this.CallPlugin(StringTable.Get2(1990694404), new object[]
        {
            this.BuildFlatJavaMap(a)
        });
    }

    public void SendNotificationTo(string a, Dictionary<string, object> b)
    {
        this.CallPlugin(StringTable.Get2(1990694435), new object[]
        {
            a,
            this.BuildFlatJavaMap(b)
        });
    }

    public void SendAlert(string a, Dictionary<string, object> b)
    {
        this.CallPlugin(StringTable.Get2(1990695360), new object[]
        {
            a,
            this.BuildFlatJavaMap(b)
        });
    }

    public void SendAlertData(Dictionary<string, object> a)
    {
        this.CallPlugin(StringTable.Get2(1990695404), new object[]
        {
            this.BuildFlatJavaMap(a)
        });
    }

    /// <summary>
    /// The dictionary is serialized with Json.Serialize, so the plugin gets one string argument
    /// instead of a Java map.
    /// </summary>
    public void SendJsonPayload(Dictionary<string, object> a)
    {
        this.CallPlugin(StringTable.Get2(1990695411), new object[]
        {
            Json.Serialize(a)
        });
    }

    public void SetTrackingId(string a)
    {
        this.CallPlugin(StringTable.Get2(1990695301), new object[]
        {
            this.currentActivity,
            a
        });
    }

    public void SetDebugTag(string a)
    {
        this.CallPlugin(StringTable.Get2(1990695318), new object[]
        {
            a
        });
    }

    public void Reset()
    {
        this.CallPlugin(StringTable.Get2(1990695359));
    }

    /// <summary>
    /// The argument order here is string first and activity second, the reverse of the other
    /// activity-taking calls.
    /// </summary>
    public void ReadValue(string a)
    {
        this.CallPlugin(StringTable.Get2(1990695262), new object[]
        {
            a,
            this.currentActivity
        });
    }
}
