using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;

public static class GameObjectExtensions
{
    /// <summary>
    /// Destroy only takes effect at the end of the current frame, while DestroyImmediate removes
    /// the object at once.
    /// </summary>
    public static bool aEx_destroy(this GameObject target, bool destroyNextFrame = false)
    {
        if (null == target)
        {
            return false;
        }

        try
        {
            if (destroyNextFrame)
            {
                UnityEngine.Object.Destroy(target);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(target);
            }
           
            return true;
        }
        catch (Exception e)
        {
            // Any exception from destroying is swallowed and reported only as false.
            return false;
        }
    }

    [Obsolete("use aEx_setUserValue instead")]
    public static void aEx_setTagSmart(this GameObject target, string tag)
    {
        try
        {
            target.tag = tag;
        }
        catch (Exception ignored)
        {

        }
    }
    /// <summary>
    /// Destroys all children of this object.
    /// </summary>
    /// <returns><c>true</c>, if children were destroyed, <c>false</c> otherwise e.g. if the object is null or has no children.</returns>
    public static bool aEx_destroyAllChildren(this GameObject target, bool destroyNextFrame = false)
    {

        if (null == target)
        {
            return false;
        }

        // Returns false when there are no children, so false does not mean the object is null.
        if (target.aEx_GetChildCount() == 0)
        {
            return false;
        }

        if (destroyNextFrame)
        {
            // Destroy is deferred, so the children stay in the transform during this loop and the
            // iteration is not disturbed.
            foreach (Transform childObject in target.transform)
            {
                UnityEngine.Object.Destroy(childObject.gameObject);
            }
        }
        else
        {
            // DestroyImmediate detaches each child at once, so index 0 is always the next
            // remaining child until the count reaches zero.
            while (target.transform.childCount > 0)
            {
                UnityEngine.Object.DestroyImmediate(target.transform.GetChild(0).gameObject);
            }
        }
        return true;
    }

    public static Bounds aEx_getBounds(this GameObject go, bool includeUi = false)
    {
        // Starting with a zero-size box at the object's position means the result always contains
        // that position, even when no renderer lies near it.
        var bounds = new Bounds(go.transform.position, Vector3.zero);
        // Includes renderers on inactive children' own objects only as far as
        // GetComponentsInChildren does by default, which skips inactive ones.
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in  renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }

        CanvasRenderer r = go.GetComponent<CanvasRenderer>();
        // Only a CanvasRenderer on this object itself is considered; UI elements on children are
        // not added.
        if (includeUi && null != r)
        {
            RectTransform rt = r.GetComponent<RectTransform>();
            var wc = rt.getWorldCorners();

            float width = (wc[0] - wc[1]).magnitude;
            float height = (wc[1] - wc[2]).magnitude;
            // The first argument is the edge from corner 1 to corner 2 and the second is the edge
            // from corner 0 to corner 1, and the box is flat in z.
            var size = new Vector3(height, width, 0);
            Bounds uiBounds = new Bounds(rt.position, size);

            bounds.Encapsulate(uiBounds);
        }


        return bounds;
    }




    /// <summary>
    /// Determines whether this instance contains the child object in its hierarchy.
    /// </summary>
    /// <returns><c>true</c> if this instance contains the object in its hierarchy; otherwise, <c>false</c>.</returns>
    /// <param name="obj">This GameObject.</param>
    /// <param name="childObject">Child object.</param>
    public static bool aEx_contains(this GameObject obj, GameObject childObject)
    {
        if (null == obj)
        {
            Log.e("passed GameObject was null");
            return false;
        }
        if (childObject == null) return false;

        // Only direct children are checked; a grandchild returns false.
        foreach (Transform childTrans in obj.transform)
        {
            if (childTrans.gameObject == childObject)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds or updates a CanvasGroup, making it possible to disable UI interactions with this game object and its childs.
    /// This is especially useful if you want to disable the interactions of one UI element, but not its childs.
    /// </summary>
    /// <param name="o">This GameObject</param>
    /// <param name="enableUiInteraction">If set to <c>false</c> this object and its childs won't receive any clicks or drag-events.</param>
    public static void aEx_allowUiInteraction(this GameObject o, bool enableUiInteraction = true)
    {
        var cg = o.aEx_GetOrAddComponent<CanvasGroup>();
        cg.blocksRaycasts = enableUiInteraction;
        // Ignoring parent groups keeps an outer CanvasGroup from overriding this setting.
        cg.ignoreParentGroups = true;
    }


    /// <summary>
    /// Sets the layer of all childs, childs-of-childs and so on.
    /// </summary>
    /// <returns>Same GameObject.</returns>
    /// <param name="obj">This GameObject.</param>
    /// <param name="newLayer">New layer.</param>
    public static GameObject aEx_setLayerInChildren(this GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            Log.e("passed GameObject was null");
            return null;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            // Recursion visits every descendant, so very deep hierarchies add one call per level.
            aEx_setLayerInChildren(child.gameObject, newLayer);
        }
        return obj;
    }


    /// <summary>
    /// Gets a component or adds it if not exists.
    /// </summary>
    /// <returns>Existing or new component.</returns>
    /// <param name="source">This GameObject.</param>
    /// <typeparam name="T">Component type.</typeparam>
    public static T aEx_GetOrAddComponent<T>(this GameObject source) where T : Component
    {
        T comp = source.GetComponent<T>();
        if (comp == null)
        {
            return source.AddComponent<T>();
        }
        return comp;
    }

    /// <summary>
    /// Sets the active state of this GameObject if it differs.
    /// </summary>
    /// <returns>this gameobject for nice nested method calls.</returns>
    /// <param name="source">This GameObject.</param>
    /// <param name="active">Active.</param>
    public static GameObject aEx_SetActive(this GameObject source, bool active)
    {
        if (source == null) return null;

        // Only activation is skipped when already active; deactivation always calls SetActive.
        if (active && source.activeSelf)
        {
            return source;
        }
        source.SetActive(active);
        return source;
    }
    [Obsolete("Use gameObject.aEx_SetActive() instead", true)]
    /// <summary>
    /// Sets the active state of this GameObject if it differs.
    /// </summary>
    /// <returns><c>true</c>, if it changes, <c>false</c> otherwise.</returns>
    /// <param name="source">This GameObject.</param>
    /// <param name="active">Active.</param>
    public static bool aEx_SetActiveIfNeeded(this GameObject source, bool active)
    {
        if (source == null) return false;

        if (active && source.activeSelf)
        {
            return false;
        }
        source.SetActive(active);
        return true;
    }

    [Obsolete("too specific for extension method")]
    /// <summary>
    /// Sets the enabled state of the specified Component if found.
    /// </summary>
    /// <returns><c>true</c>, if it changes, <c>false</c> otherwise.</returns>
    /// <param name="g">F GameObject.</param>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    /// <typeparam name="B">Behaviour to find and enable</typeparam>
    public static bool aEx_setEnabledIfFound<B>(this GameObject g, bool enabled) where B : Behaviour
    {
        if (null == g)
        {
            Log.e("Passed gameobject was null");
            return false;
        }

        B b = g.GetComponent<B>();
        if (null == b) return false;

        if (b.enabled != enabled)
        {
            b.enabled = enabled;
            return true;
        }

        return false;
    }

    [Obsolete("too specific for extension method")]
    /// <summary>
    /// Sets the enabled state of the specified Component, adds the component if not found.
    /// </summary>
    /// <returns><c>true</c>, if it changes, <c>false</c> otherwise.</returns>
    /// <param name="g">F GameObject.</param>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    /// <typeparam name="B">Behaviour to enable</typeparam>
    public static bool aEx_setEnabledIfNotFound<B>(this GameObject g, bool enabled) where B : Behaviour
    {
        if (null == g)
        {
            Log.e("Passed gameobject was null");
            return false;
        }

        // Returns false without changing anything when the component already exists, so an
        // existing component's enabled state is left as it is.
        if (null != g.GetComponent<B>())
            return false;


        B b = g.AddComponent<B>();
        if (b.enabled != enabled)
        {
            b.enabled = enabled;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets the enabled state of this collider if it differs.
    /// </summary>
    /// <returns><c>true</c>, if it changes, <c>false</c> otherwise.</returns>
    /// <param name="g">G.</param>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    public static bool aEx_setEnabled(this Collider g, bool enabled)
    {
        if (null == g) return false;

        if (g.enabled != enabled)
        {
            g.enabled = enabled;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes a component or script at runtime if existing.
    /// </summary>
    /// <returns><c>true</c>, if operation was successfully, <c>false</c> if component wasn't existing already or an error occured.</returns>
    /// <param name="source">This GameObject</param>
    /// <typeparam name="T">The type of component to remove.</typeparam>
    public static bool aEx_RemoveComponent<T>(this GameObject source, bool destroyNextFrame = false) where T : Component
    {
        try
        {
            T comp = source.GetComponent<T>();
            if (comp == null)
            {
                return false;
            }
            // Removal goes through aEx_RemoveFromParent with the same frame-deferral flag.
            return comp.aEx_RemoveFromParent(destroyNextFrame);
        }
        catch (Exception e)
        {
            Log.e(e);
            return false;
        }
    }

    public static T CopyCloneInto<T>(this T original, GameObject targetGo) where T : Component
    {
        Type type = original.GetType();
        var dst = targetGo.AddComponent(type) as T;
        // GetFields returns only public fields, so private and serialized-private state and
        // properties are not copied.
        var fields = type.GetFields();
        foreach (var field in fields)
        {
            if (field.IsStatic) continue;
            // Reference-type fields are shared between the original and the clone, not duplicated.
            field.SetValue(dst, field.GetValue(original));
        }
        return dst as T;
    }

    /// <summary>
    /// Gets a component if it already exists, else adds it.
    /// </summary>
    /// <returns>The existing or new component.</returns>
    /// <param name="source">This GameObject.</param>
    public static Component aEx_GetOrAddComponent(this GameObject source, Type type)
    {
        Component comp = source.GetComponent(type);
        if (comp == null)
        {
            comp = source.AddComponent(type);
        }
        return comp;
    }


    public static object aEx_setUserValue(this GameObject self, string key, object value)
    {
        // Adds a HashMapComp to the object on first use.
        var hash = self.aEx_GetOrAddComponent<HashMapComp>();
        if (hash.ContainsKey(key))
        {
            // Returns the previous value for the key, or null when the key was new.
            var current = hash[key];
            hash.Add(key, value);
            return current;
        }
        else
        {
            hash.Add(key, value);
        }
        return null;
    }

    /// <summary>
    /// Reads the value stored on this GameObject, or the default value of <typeparamref name="T"/> if not found.
    /// </summary>
    /// <returns>The user value.</returns>
    /// <param name="self">Self.</param>
    /// <param name="key">Key.</param>
    [Obsolete("Use the other version instead")]
    public static T aEx_getUserValue<T>(this GameObject self, string key)
    {
        return aEx_getUserValue<T>(self, key, default(T));
    }

    /// <summary>
    /// Reads the value. Use <see cref="void aEx_setUserValue(GameObject self, string key, object value)"/> first to add it.
    /// </summary>
    /// <returns>The user value.</returns>
    /// <param name="self">Self.</param>
    /// <param name="key">Key.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static T aEx_getUserValue<T>(this GameObject self, string key, T fallbackValue)
    {

        if (null != self)
        {
            var hash = self.GetComponent<HashMapComp>();
            if (null != hash && hash.ContainsKey(key))
            {
                var value = hash[key];
                // A stored value of another type, or a stored null, yields the fallback instead of
                // throwing.
                if (value is T)
                {
                    return (T)value;
                }
            }
        }
        return fallbackValue;
    }

    /// <summary>
    /// Invoke this action if it's not null. If it's null it will be ignored, no exception will be thrown.
    /// </summary>
    /// <param name="self">Self.</param>
    public static bool InvokeIfNotNull(this UnityAction self)
    {
        if (null != self)
        {
            self.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Invoke this event if it's not null. If it's null it will be ignored, no exception will be thrown.
    /// </summary>
    /// <param name="self">Self.</param>
    public static bool InvokeIfNotNull(this UnityEvent self)
    {
        if (null != self)
        {
            self.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Invoke this event if it's not null. If it's null it will be ignored, no exception will be thrown.
    /// </summary>
    /// <param name="self">Self.</param>
    public static bool InvokeIfNotNull<T>(this UnityEvent<T> self, T arg0)
    {
        if (null != self)
        {
            self.Invoke(arg0);
            return true;
        }
        return false;
    }

    public static T aEx_getComponentInChildX<T>(this GameObject gameObject, string childXName) where T : Component
    {
        // Searches this object and all descendants and returns the first component whose object
        // has the exact name.
        T[] cps = gameObject.GetComponentsInChildren<T>();
        foreach (var cp in cps)
        {
            if (cp.gameObject.name.Equals(childXName))
            {
                return cp;
            }
        }
        return default(T);
    }

    public static T aEx_getComponentInParents<T>(this GameObject gameObject) where T : Component
    {

        var cp = gameObject.GetComponent<T>();
        if (null != cp)
        {
            return cp;
        }

        GameObject parent = gameObject.aEx_GetParent();
        // The parent != gameObject check guards the recursion from looping on itself.
        if (null != parent && parent != gameObject)
        {
            return parent.aEx_getComponentInParents<T>();
        }


        return default(T);
    }


    public static string aEx_getPathInScene(this GameObject self)
    {
        var parent = self.aEx_GetParent();
        if (null == parent)
        {
            // Builds a path like "Root=>Panel=>Button" by recursing up to the root.
            return string.Empty + self.name;
        }

        return parent.aEx_getPathInScene() + "=>" + self.name;
    }


    public static GameObject aEx_addChild(this GameObject parent, GameObject child, bool worldPositionStays = false, bool insertAsFirstElem = false, bool setActive = true)
    {

        if (null == parent)
        {
            // The message uses child.name, so a null child here throws a NullReferenceException
            // instead.
            throw new Exception("GameObject was null, can't add child " + child.name);
        }

        if (null == child)
        {
            // makes no sense but it is non-critical
            return null;
        }

        // When the child already has this parent, neither worldPositionStays nor insertAsFirstElem
        // is applied.
        if (Equals(parent.transform, child.transform.parent))
        {
            //no need to add again
            return parent;
        }

        // With setActive false the child is added inactive.
        if (!setActive)
        {
            child.SetActive(false);
        }
        child.transform.SetParent(parent.transform, worldPositionStays);

        if (insertAsFirstElem)
        {
            // set scrollview content first panel elem
            child.transform.SetAsFirstSibling();
        }


        // Returns the child after a new attach but the parent when it was already attached.
        return child;
    }

    public static GameObject aEx_GetParent(this GameObject child)
    {
        if (null == child || null == child.transform.parent)
        {
            return null;
        }

        return child.transform.parent.gameObject;
    }

    public static bool aEx_SetParent(this GameObject child, GameObject newParent)
    {
        if (null == child || null == newParent)
        {
            return false;
        }

        // Setting transform.parent keeps the world position, unlike aEx_addChild which defaults to
        // keeping the local position.
        child.transform.parent = newParent.transform;
        return true;
    }

    public static bool aEx_isChildOf(this GameObject child, GameObject possibleParent, bool checkOnlyDirectParent = false)
    {
        if (null == possibleParent || null == child)
        {
            return false;
        }
        var parent = child.aEx_GetParent();
        if (Equals(possibleParent, parent))
        {
            return true;
        }
        if (checkOnlyDirectParent)
        {
            return false;
        }
        else
        {
            // When the chain reaches the root, parent is null and the null check above ends the
            // recursion with false.
            return parent.aEx_isChildOf(possibleParent, checkOnlyDirectParent);
        }
    }

    /// <summary>
    /// Returns all child objects if predicate is true.
    /// </summary>
    /// <param name="s">Parent GameObject.</param>
    /// <param name="callback">Func to determine if this child should be included in the result.</param>
    /// <returns>List of childs or empty list if none matches.</returns>
    public static IEnumerable<GameObject> WhereChild(this GameObject s, Func<GameObject, bool> callback)
    {
        return s.transform.WhereChild(callback);
    }

    /// <summary>
    /// Iterates through all child GameObjects and invokes given callback for each.
    /// </summary>
    /// <param name="s">Parent GameObject.</param>
    /// <param name="callback">Callback.</param>
    public static void ForEachChild(this GameObject s, Action<GameObject> callback)
    {
        s.transform.ForEachChild(callback);
    }



    /// <summary>
    /// Gets the child at given position starting with 0. 
    /// Logs an error and returns null if position is out of bounds.
    /// </summary>
    /// <returns>The child.</returns>
    /// <param name="parent">This GameObject.</param>
    /// <param name="i">Position of child starting with 0.</param>
    public static GameObject aEx_GetChild(this GameObject parent, int i)
    {

        var trans = parent.transform;

        // Negative positions are not checked here.
        if (trans.childCount <= i)
        {
            Log.e("pos=" + i + " > " + parent + ".childCount=" + trans.childCount);
            return null;
        }
        return trans.GetChild(i).gameObject;
    }

    /// <summary>
    /// Returns the number of childs. If GameObject is null returns 0.
    /// </summary>
    /// <returns>The child count.</returns>
    /// <param name="parent">Parent.</param>
    public static int aEx_GetChildCount(this GameObject parent)
    {
        if (null == parent)
        {
            return 0;
        }

        return parent.transform.childCount;
    }

    /// <summary>
    /// Returns child with specified name or null if child was not found.
    /// Faily slow impl: performs a linear search. Cache result if possible or opt for a different impl if needed.
    /// You can use GameObject.Find(String) which is faster as it is implemented native.
    /// Finds hidden gameobjects as well.
    /// </summary>
    /// <returns>The child.</returns>
    /// <param name="parent">Parent.</param>
    /// <param name="uniqueNameId">Name.</param>
    public static GameObject aEx_GetChild(this GameObject parent, string uniqueNameId)
    {
        if (null == parent)
        {
            Log.e("Parent go was null, cant find child " + uniqueNameId);
            return null;
        }
        // Only direct children are searched, and the first name match wins when names repeat.
        foreach (Transform child in parent.transform)
        {
            if (child.gameObject.name.Equals(uniqueNameId))
            {
                return child.gameObject;
            }
        }
        return null;
    }

    // The same lookup as aEx_GetChild(string).
    public static GameObject GetChild(this GameObject parent, string uniqueNameId)
    {
        return parent.aEx_GetChild(uniqueNameId);
    }


    /// <summary>
    /// Gets or creates child with a unique ID.
    /// If not found creates a new GameObject and adds it into the hierachy as a child.
    /// </summary>
    /// <returns>The or add child.</returns>
    /// <param name="parentGo">This GameObject.</param>
    /// <param name="uniqueNameId">Unique ID e.g. "my_special_layout_holder".</param>
    public static GameObject aEx_GetOrAddChild(this GameObject parentGo, string uniqueNameId)
    {

        // Transform.Find also accepts slash-separated paths, so a name containing '/' is treated
        // as a path.
        Transform child = parentGo.transform.Find(uniqueNameId);
        if (child != null)
        {
            return child.gameObject;
        }
        else
        {
            // The new object is created at the scene root and then parented with the local
            // position kept.
            return parentGo.aEx_addChild(new GameObject(uniqueNameId));
        }
    }

    public static bool aEx_DestroySpriteTexture(this GameObject spriteGO)
    {
        try
        {
            if (null == spriteGO)
            {
                return false;
            }

            SpriteRenderer sprRender = spriteGO.GetComponent<SpriteRenderer>();
            if (null == sprRender || null == sprRender.material)
            {
                return false;
            }

            Texture2D tex = sprRender.material.mainTexture as Texture2D;
            if (null == tex)
            {
                return false;
            }

            return tex.destroy();
        }
        catch (Exception e)
        {
            Log.e(e);
        }
        return false;
    }

    public static void setupForInputSystemIfNeeded(this Component self, bool forceBoxCollider)
    {
        InputHelper.getOrAddEventSystem();

        // Camera.main must exist, otherwise this throws before the collider is scheduled.
        Camera.main.gameObject.aEx_GetOrAddComponent<PhysicsRaycaster>();

        // The collider is added on the next update rather than now.
        self.execOnNextUpdate(() =>
        {
            addCollider(self, forceBoxCollider);
        });

    }

    private static Collider addCollider(Component self, bool forceBoxCollider)
    {
        // A sprite gets a BoxCollider unless it already has a box or sphere collider.
        if (self.GetComponent<SpriteRenderer>() != null
            && self.GetComponent<BoxCollider>() == null
            && self.GetComponent<SphereCollider>() == null)
        {
            return self.gameObject.AddComponent<BoxCollider>();
        }
        else if (self.GetComponent<MeshRenderer>() != null
            && self.GetComponent<MeshCollider>() == null
            && self.GetComponent<BoxCollider>() == null
            && self.GetComponent<SphereCollider>() == null)
        {
            // A mesh without any collider gets a MeshCollider unless a BoxCollider is forced.
            if (forceBoxCollider)
            {
                return self.gameObject.AddComponent<BoxCollider>();
            }
            else
            {
                return self.gameObject.AddComponent<MeshCollider>();
            }
        }
        // Returns null when the object has no matching renderer or already has a collider.
        return null;

    }
    public static T GetOrAddComponent<T>(this GameObject source) where T : Component
    {
        return source.aEx_GetOrAddComponent<T>();
    }

    // Null-safe: false when there is no behaviour.
    public static bool setEnabled(this Behaviour b, bool enabled = true)
    {
        if (b == null) return false;
        b.enabled = enabled;
        return true;
    }

    public static bool isEnabled(this Behaviour b)
    {
        return b != null && b.enabled;
    }

    // Enabled and on an active object.
    public static bool aEx_isEnabled(this Behaviour b)
    {
        return b != null && b.isActiveAndEnabled;
    }

    // Null-safe: destroys the component's whole GameObject.
    public static bool aEx_destroyGameObject(this Component c, bool destroyNextFrame = false)
    {
        return c != null && c.gameObject.aEx_destroy(destroyNextFrame);
    }

    // Null-safe Destroy of any engine object (textures, materials, ...).
    public static bool destroy(this UnityEngine.Object o)
    {
        if (o == null) return false;
        UnityEngine.Object.Destroy(o);
        return true;
    }

    // Sets the color of the object's renderers' materials.
    public static GameObject aEx_setColor(this GameObject go, Color color)
    {
        foreach (var r in go.GetComponentsInChildren<Renderer>()) r.material.color = color;
        return go;
    }

    public static GameObject aEx_setShader(this GameObject go, string shaderName)
    {
        foreach (var r in go.GetComponentsInChildren<Renderer>()) r.aEx_setShader(shaderName);
        return go;
    }

    public static Renderer aEx_setShader(this Renderer r, string shaderName)
    {
        var shader = Shader.Find(shaderName);
        if (shader == null) Log.e("Shader not found: " + shaderName);
        else r.material.shader = shader;
        return r;
    }

    public static IEnumerable<GameObject> WhereChild(this Transform t, Func<GameObject, bool> callback)
    {
        var result = new List<GameObject>();
        foreach (Transform c in t) if (callback(c.gameObject)) result.Add(c.gameObject);
        return result;
    }

    public static void ForEachChild(this Transform t, Action<GameObject> callback)
    {
        var children = new List<GameObject>();
        foreach (Transform c in t) children.Add(c.gameObject);
        foreach (var c in children) callback(c);
    }

    // Bottom-left, top-left, top-right, bottom-right in world space.
    public static Vector3[] getWorldCorners(this RectTransform rt)
    {
        var corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return corners;
    }
}
