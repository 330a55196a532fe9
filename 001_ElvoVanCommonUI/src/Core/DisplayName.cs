namespace ElvoVan.Common.Core;

/// <summary>
/// A text to show and the value it stands for, as a combo box item (DisplayMemberPath = "Name").
/// </summary>
public class DisplayName
{
    public DisplayName(string name, object value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }
    public object Value { get; }

    public override string ToString()
    {
        return Name;
    }
}
