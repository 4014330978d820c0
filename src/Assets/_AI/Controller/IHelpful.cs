/*
 * Declares a single callback through which an implementer answers a help call from the given
 * entity.
 */
using Assets._Controllable.BasicEntity;

namespace Assets._AI.Controller
{
    internal interface IHelpful
    {
        void AnswerHelpCall(IEntityControllable entity);
    }
}
