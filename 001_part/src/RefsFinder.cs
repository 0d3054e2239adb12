/*
 * Works in the editor as well as in play mode: setting findRefs runs one search on the next Update
 * and then clears the flag. The searched type comes from referenceTypeObj (or its base type), and
 * the referenced side comes from obj (or its base type). Both type names are copied into the
 * string fields for display. The result fills referencers with objects that refer either to obj
 * itself or to any instance of its type.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

[System.Serializable]
[ExecuteInEditMode]
public class RefsFinder : MonoBehaviour
{
    private Type targetType;
    private Type refType;
    public Object referenceTypeObj;
    public bool useBaseTargetType;
    public string targetTypeName;
    public Object obj;
    public bool useBaseRefType;
    public string refTypeName;
    public bool queryResources;
    public bool findRefsToTypeInsteadOfObject;
    public bool searchProps;
    public bool findRefs;
    public ObjectWithRefs[] referencers;

    public RefsFinder() => queryResources = true;

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
        if(findRefs)
        {
            findRefs = false;
            // The flag is already cleared, so a missing referenceTypeObj or obj ends the request
            // and leaves referencers unchanged.
            if(referenceTypeObj != null)
            {
                if(useBaseTargetType)
                    targetType = referenceTypeObj.GetType().BaseType;
                else
                    targetType = referenceTypeObj.GetType();
                targetTypeName = targetType.Name;
                if(obj != null)
                {
                    if(useBaseRefType)
                        refType = obj.GetType().BaseType;
                    else
                        refType = obj.GetType();
                    refTypeName = refType.Name;
                    if(findRefsToTypeInsteadOfObject)
                        referencers = FrozenMemoryTools.FindObjectsOfTypeWithRefsToType(targetType, refType, queryResources, searchProps);
                    else
                        referencers = FrozenMemoryTools.FindObjectsOfTypeWithRefsToObject(targetType, obj, queryResources, searchProps);
                }
            }
        }
    }
}
