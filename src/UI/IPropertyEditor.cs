namespace TrickyTracker.UI;

/// <summary>
/// Lets the UI read and write a widget's value without knowing its concrete type.
/// </summary>
public interface IPropertyEditor
{
    /// <summary>
    /// Get the current value from the editor widget
    /// </summary>
    /// <returns>The current value</returns>
    object GetValue();
    
    /// <summary>
    /// Set the current value in the editor widget
    /// </summary>
    /// <param name="value">The value to set</param>
    void SetValue(object value);
}
