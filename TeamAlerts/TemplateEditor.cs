/// <summary>
/// Editor of the subscription templates; the subscriptions page holds one.
/// </summary>
public class TemplateEditor
{
}
