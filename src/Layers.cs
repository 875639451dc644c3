/// <summary>
/// Unity layer indices the code compares gameObject.layer with.
/// </summary>
public enum Layers
{
    Pickable = 8
}
