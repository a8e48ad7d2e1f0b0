/// <summary>
/// The project's settings. The level scene only holds a reference to them.
/// </summary>
public class ProjectConfig
{
}
