/*
 * Event actions that use reflection, driven by type, member and parameter names given as strings,
 * to build and remove status effects and to set values on or call methods of event object
 * components. String values are turned into typed values with TypeDescriptor converters. A value
 * that fails to convert is logged, or makes that candidate be skipped, rather than stopping the
 * event. The status effect actions work on each entity that ForEachTarget yields for the target
 * ID. The component actions pick either one object by ID or every element in the event room.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using System.ComponentModel;
using Object = UnityEngine.Object;
using Component = UnityEngine.Component;

/// <summary>
/// Add a status Effect from an event
/// </summary>
public class Action_AddStatusEffect : EventAction
{
    string targetEntityId;
    string casterEntityId;
    string statusEffectName;
    /// <summary>
    /// Name and string-value pairs, matched by name against constructor parameters in Operation.
    /// Clone passes the same list reference, so the clone shares it.
    /// </summary>
    List<KeyValuePair<string, string>> parameters;

    public Action_AddStatusEffect( string statusEffectName, string targetEntityId, string casterEntityId, List<KeyValuePair<string, string>> parameters )
    {
        this.statusEffectName = statusEffectName;
        this.targetEntityId = targetEntityId;
        this.casterEntityId = casterEntityId;
        this.parameters = parameters;
    }
    
    public override void PostGenerate()
    {
        if( !happened )
            return;

        // The caster is resolved once and shared by every target. A failed lookup or a failed cast
        // gives null, which Operation replaces with the target itself.
        var caster = randomEvent.GetEntityByEventID( casterEntityId ) as GameEntity;
        base.ForEachTarget( targetEntityId, e => Operation( e as GameEntity, caster ) );
    }

    /// <summary>
    /// Tries each public constructor of the named type in the order GetConstructors returns them.
    /// It invokes the first one whose parameters can all be filled and adds the new effect to the
    /// target's actualStatics.
    /// </summary>
    void Operation( GameEntity target, GameEntity caster )
    {
        List<object> parameterList = new List<object>();

        var effectType = Type.GetType( statusEffectName );
        var constructors = effectType.GetConstructors();
        foreach( var constructor in constructors )
        {
            parameterList.Clear();
            var parameterInfos = constructor.GetParameters();
            // Parameterless constructors are skipped, so an effect type needs at least one
            // constructor with parameters to be created here.
            if( parameterInfos.Length == 0 )
                continue;

            foreach( var info in parameterInfos )
            {
                // Parameters are matched by name. parent gets the target, caster gets the caster
                // or the target when there is none, and eventLevel gets the event's level. Any
                // other name gets the converted value of the pair with the same key.
                if( info.Name == "parent" )
                {
                    parameterList.Add( target );
                }
                else if( info.Name == "caster" )
                {
                    if( caster != null )
                        parameterList.Add( caster );
                    else
                        parameterList.Add( target );
                }
                else if( info.Name == "eventLevel" )
                {
                    parameterList.Add( randomEvent.eventLevel );
                }
                else
                {
                    foreach( var p in parameters )
                    {
                        // A duplicate key adds one value for each matching pair, and a failed
                        // conversion adds nothing. Either way the counts checked below no longer
                        // match, and this constructor is rejected.
                        if( info.Name == p.Key )
                        {
                            try
                            {
                                var converter = TypeDescriptor.GetConverter( info.ParameterType );
                                parameterList.Add( converter.ConvertFromString( p.Value ) );
                            }
                            catch( Exception e )
                            {
                                Debug.LogWarning( "Unable to parse string parameter into object form: " + e.Message );
                            }
                        }
                    }
                }
            }

            // The parameters named parent, caster and eventLevel are supplied automatically, so every
            // string parameter must be used. For example, a constructor (parent, caster, duration) with
            // one string parameter gives 3 == 1 + 2.
            int autoCount = parameterInfos.Count( pi => pi.Name == "parent" || pi.Name == "caster" || pi.Name == "eventLevel" );
            // Example: a constructor (parent, eventLevel, amount) with no amount pair fills only
            // two of its three slots, so it is rejected. For (parent, amount) with pairs amount
            // and color, both slots fill, but 2 is not 2 + 1, so the unused color pair also
            // rejects it.
            if( parameterList.Count == parameterInfos.Length && parameterList.Count == parameters.Count + autoCount )
            {
                bool typeMismatch = false;
                for( int i = 0; i < parameterList.Count; ++i )
                {
                    var reflectiveType = parameterInfos[ i ].ParameterType;
                    var actualType = parameterList[ i ].GetType();
                    // Each value must be assignable to the parameter type at the same index, for
                    // example a converted int to an int slot. Any mismatch moves on to the next
                    // constructor.
                    if( !reflectiveType.IsAssignableFrom( actualType ) )
                    {
                        typeMismatch = true;
                        break;
                    }
                }

                if( !typeMismatch )
                {
                    var experienceEffect = constructor.Invoke( parameterList.ToArray() ) as StatusEffect;
                    target.actualStatics.AddNewStatusEffect( experienceEffect );
                    // Stops at the first constructor that succeeds, so at most one effect is added
                    // to each target.
                    break;
                }
            }
        }
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_AddStatusEffect( statusEffectName, targetEntityId, casterEntityId, parameters );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}

/// <summary>
/// Remove a status Effect from an event
/// </summary>
public class Action_RemoveStatusEffect : EventAction
{
    string targetEntityId;

    string statusEffectClassName;

    public Action_RemoveStatusEffect(string statusEffectClassName, string targetEntityId )
    {
        this.statusEffectClassName = statusEffectClassName;
        this.targetEntityId = targetEntityId;
    }

    public override void PostGenerate()
    {
        if( !happened )
            return;

        // An unknown type name returns null, and the action then removes nothing.
        var statusEffectType = Type.GetType( statusEffectClassName );
        if( statusEffectType == null )
            return;

        base.ForEachTarget( targetEntityId, e => { var target = e as GameEntity; target.actualStatics.RemoveStatusEffectsOfType( statusEffectType ); } );
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_RemoveStatusEffect( statusEffectClassName, targetEntityId );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}

/// <summary>
/// Sets the enabled status of an event object from an event
/// </summary>
public class Action_SetEventObjectValues : EventAction
{
    private string componentTypeName;
    private string objectId;

    List<KeyValuePair<string, string>> parameters;

    public Action_SetEventObjectValues(string objectId, string componentTypeName, List<KeyValuePair<string, string>> parameters )
    {
        this.objectId = objectId;
        this.componentTypeName = componentTypeName;
        this.parameters = parameters;
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        // The name is tried as given first, then as a UnityEngine type, so "Light" becomes
        // "UnityEngine.Light, UnityEngine". If both lookups fail, the action does nothing.
        var targetType = Type.GetType( componentTypeName );
        if( targetType == null )
        {
            targetType = Type.GetType( string.Format( "UnityEngine.{0}, UnityEngine", componentTypeName ) );
            if( targetType == null )
                return;
        }

        List<Component> objectList = new List<Component>( );
        // With an ID, only the first matching component on that object or its children is changed.
        // Without an ID, the first matching component of each element in the event room is
        // changed.
        if( objectId != null )
        {
            GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID( objectId );
            if( eventObject != null )
            {
                Component component = eventObject.GetComponentInChildren( targetType );
                if( component != null )
                    objectList.Add( component );
            }
        }
        else if( componentTypeName != null )
        {
            foreach( var e in randomEvent.eventRoom.elementList )
            {
                Component component = e.gameObject.GetComponentInChildren( targetType );
                if( component != null )
                    objectList.Add( component );
            }
        }

        if( objectList.Count == 0 )
            return;

        foreach( var o in objectList )
        {
            foreach( var p in parameters )
            {
                // Each key is looked up first as an instance field, public or not. Only when no
                // field has that name is it tried as a writable property.
                var field = targetType.GetField( p.Key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
                if( field != null )
                {
                    // A value that fails to convert is logged and skipped, and the other keys and
                    // objects are still processed.
                    try
                    {
                        var converter = TypeDescriptor.GetConverter( field.FieldType );
                        var value = converter.ConvertFromString( p.Value );
                        field.SetValue( o, value );
                    }
                    catch( Exception e )
                    {
                        Debug.LogWarning( string.Format( "Unable to parse string parameter '{0} into object form: {1}", p.Key, e.Message ) );
                    }
                }
                else
                {
                    PropertyInfo property = targetType.GetProperty( p.Key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
                    // A key that matches neither a field nor a writable property is ignored
                    // without a log.
                    if( property != null && property.CanWrite )
                    {
                        try
                        {
                            var converter = TypeDescriptor.GetConverter( property.PropertyType );
                            var value = converter.ConvertFromString( p.Value );
                            property.SetValue( o, value, null );
                        }
                        catch( Exception e )
                        {
                            Debug.LogWarning( string.Format( "Unable to parse string parameter '{0} into object form: {1}", p.Key, e.Message ) );
                        }
                    }
                }
            }
        }
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_SetEventObjectValues( objectId, componentTypeName, parameters );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}

/// <summary>
/// Calls a method (function) on a event object from an event
/// </summary>
public class Action_CallEventObjectMethod : EventAction
{
    private string componentTypeName;
    private string objectId;
    private string methodName;

    List<KeyValuePair<string, string>> parameters;

    public Action_CallEventObjectMethod(string objectId, string componentTypeName, string methodName, List<KeyValuePair<string, string>> parameters )
    {
        this.objectId = objectId;
        this.componentTypeName = componentTypeName;
        this.methodName = methodName;
        this.parameters = parameters;
    }

    public override void PostGenerate()
    {
        if( !happened )
            return;

        // Resolves the component type with the same UnityEngine fallback as
        // Action_SetEventObjectValues, and returns quietly when the type or the method name is
        // missing.
        var targetType = Type.GetType( componentTypeName );
        if( targetType == null )
        {
            targetType = Type.GetType( string.Format( "UnityEngine.{0}, UnityEngine", componentTypeName ) );
            if( targetType == null )
                return;
        }

        if( methodName == null )
            return;

        List<Component> objectList = new List<Component>( );
        if( objectId != null )
        {
            GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID( objectId );
            if( eventObject != null )
            {
                Component component = eventObject.GetComponentInChildren( targetType );
                if( component != null )
                    objectList.Add( component );
            }
        }
        else if( componentTypeName != null )
        {
            foreach( var e in randomEvent.eventRoom.elementList )
            {
                Component component = e.gameObject.GetComponentInChildren( targetType );
                if( component != null )
                    objectList.Add( component );
            }
        }

        if( objectList.Count == 0 )
            return;

        foreach( var o in objectList )
            Operation( o, targetType );
    }

    /// <summary>
    /// Scans the type's public methods for the configured name, calls the first overload it can
    /// satisfy on the component, then stops.
    /// </summary>
    void Operation( Component component, Type scriptType )
    {
        MethodInfo[] methods = scriptType.GetMethods();
        foreach( var info in methods )
        {
            if( info.Name != methodName )
                continue;

            var infoParams = info.GetParameters();
            // An overload with no parameters is called as soon as it is reached, even when
            // parameters were configured. Its place in the method list therefore decides whether
            // it runs instead of a parameterized overload.
            if( infoParams.Length == 0 )
            {
                info.Invoke( component, null );
                break;
            }

            // Parameters are matched by position, not by key: the i-th pair's value is converted
            // to the i-th parameter's type. The pair order must therefore follow the method
            // signature.
            if( infoParams.Length != parameters.Count )
                continue;

            var parameterList = new List<object>();

            bool conversionError = false;
            for( int i = 0; i < infoParams.Length; ++i )
            {
                try
                {
                    var converter = TypeDescriptor.GetConverter( infoParams[ i ].ParameterType );
                        parameterList.Add( converter.ConvertFromString( parameters[ i ].Value ) );
                }
                catch
                {
                    // Any conversion failure moves on to the next overload without a log. For
                    // example, "abc" for an int parameter throws in ConvertFromString.
                    conversionError = true;
                    break;
                }
            }

            if( !conversionError )
            {
                info.Invoke( component, parameterList.ToArray() );
                // Only one overload is invoked for each component.
                break;
            }
        }
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_CallEventObjectMethod( objectId, componentTypeName, methodName, parameters );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
