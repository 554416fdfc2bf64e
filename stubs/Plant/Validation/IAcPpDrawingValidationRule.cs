// Stand-in for the plant validation framework's contract of a drawing validation rule.
namespace Autodesk.ZenlaTro.Validation
{
    public interface IAcPpDrawingValidationRule
    {
        string Guid { get; }
        bool GetEnabledFromCurrentProject();
        void SetEnabledToCurrentProject(bool value);
    }
}
