/// <summary>
/// Kept in development builds only.
/// </summary>
public class IncludeInBuildIfDefine_Dev : BaseInBuildIfDefine
{
}
