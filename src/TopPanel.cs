/// <summary>
/// Window whose empty OnEnable override skips the base UIWindow enable step.
/// </summary>
public class TopPanel : UIWindow
{
    public override void OnEnable() { }
}
