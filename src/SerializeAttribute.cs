using System;

// Forces generated save game JSON code to add the calling value to save files even if it is defaulted.  Normally there is a check for default values because they don't always need to be serialized
// Example use case: Serializing the owner of an item within a chest for bunny run, "" means there is no owner, but when loading the data it may default to null and remove the value from the item data
[AttributeUsage(AttributeTargets.Field)]
public class SaveDefaultValues : Attribute { }

// forces ANY serialized or non-serialized field into a string
[AttributeUsage(AttributeTargets.Field)]
public class SaveAsString : Attribute { } 

/// Marks a field as set at runtime, regardless of its current value
/// Only use this within the PersistenceStateAttribute inheriting classes
/// Custom serialization has to be implemented for non-primitive types
[AttributeUsage(AttributeTargets.Field)]
public class RuntimeField : Attribute { } // doesn't actually do anything, just used for readability and determining how to parse the generated code
