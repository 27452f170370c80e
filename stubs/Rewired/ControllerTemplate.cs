// Stand-in for Rewired's controller template interfaces that the project's own templates extend.
namespace Rewired
{
    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }
}
