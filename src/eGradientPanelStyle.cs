/*
 * Names five gradient styles, numbered 0 through 4 in declaration order.
 */
namespace Perception.RPC.Demo {
    public enum eGradientPanelStyle {
        Horizontal,
        Vertical,
        ForwardDiagonal,
        BackwardDiagonal,
        Eliptical,
    }
}
