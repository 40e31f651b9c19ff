/*
 * Names the easing curve kinds a tween can pick from; it holds no behaviour of its own.
 */
namespace StreamLib.Effects.Tween
{
    public enum EasingType
    {
        Step,
        Linear,
        Sine,
        Quadratic,
        Cubic,
        Quartic,
        Quintic
    }
}
