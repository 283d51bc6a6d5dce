/*
 * Observable in-app banner that holds a severity, a message, a close flag and an optional
 * asynchronous action. Two notifications count as equal when their Name values match, whatever
 * their message or level, so Name works as the identity key. This lets collections and lookups
 * find an existing banner by Name alone.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Zalvimex.Models;

public partial class InWindowNotification : ObservableObject, IEquatable<InWindowNotification>
{
    [ObservableProperty]
    public InWindowNotificationLevel level;
    
    [ObservableProperty]
    public string name;
    
    [ObservableProperty]
    public string message;
    
    [ObservableProperty]
    public bool closable = true;
    
    [ObservableProperty]
    public string actionTitle = string.Empty;
    
    /// <summary>
    /// The button's asynchronous callback; it is offered only together with a non-empty
    /// ActionTitle.
    /// </summary>
    public Func<Task> Action;
    
    public bool IsWarning => Level == InWindowNotificationLevel.Warning;
    public bool IsError => Level == InWindowNotificationLevel.Error;
    /// <summary>
    /// True only when both parts are present: a callback with an empty title, or a title with no
    /// callback, gives false.
    /// </summary>
    public bool HasAction => Action != null && ActionTitle != string.Empty;
    
    /// <summary>
    /// Routes through static object.Equals, which handles null on either side before calling the
    /// overridden Equals.
    /// </summary>
    public static bool operator ==(InWindowNotification left, InWindowNotification right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(InWindowNotification left, InWindowNotification right)
    {
        return !Equals(left, right);
    }

    public bool Equals(InWindowNotification other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other)) 
            return true;
        
        // Only Name is compared, so a notification with a new message but the same Name equals the
        // old one.
        return Name == other.Name;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;
        
        if (ReferenceEquals(this, obj)) 
            return true;
        
        // The exact-type check keeps a derived instance from comparing equal to a base instance.
        if (obj.GetType() != GetType()) 
            return false;
        
        return Equals((InWindowNotification)obj);
    }

    /// <summary>
    /// Hashes Name to stay consistent with Equals, which also compares only Name.
    /// </summary>
    public override int GetHashCode() => Name.GetHashCode();
    
    public enum InWindowNotificationLevel
    {
        Warning,
        Error
    }
}
