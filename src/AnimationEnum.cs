/*
 * Declares the shared enumerations the game uses for its state machines, animation options and
 * collision grouping. Several start explicitly at zero, and a field of any of these types defaults
 * to its first member.
 */
namespace RotorGame
{
    public enum AnimationState
    {
        Stopped = 0,
        Playing,
        Rewinding,
        NULL
    }
    public enum OnFinishAnimation
    {
        Stop = 0,
        Loop,
        Rewind,
        RewindLoop,
        Reset,
        NULL
    }
    public enum SpawnerState
    {
        Closed = 0,
        ShadowFadeIn,
        PanelOpening,
        ShipEntering,
        PanelClosing,
        ShadowFadeOut
    }
    public enum ProjectileType { Bullet, Shell }
    public enum ColliderType { NULL, LINE, CIRCLE }
    /// <summary>
    /// AirMine's collider joins ENEMY, ignores TERRAIN and treats contact with PLAYER as fatal; an
    /// unset field of this type is ALL.
    /// </summary>
    public enum CollisionGroup { ALL, PLAYER, PLAYER_BULLET, ENEMY, ENEMY_BULLET, AIRMINE, DOOR, TERRAIN, SENSOR }
    public enum CameraOffset { Upper = 0, Lower, Mid }
    public enum SwitchState { On = 0, SwitchingOn, SwitchingOff, Off }
    public enum DoorState
    {
        Closed = 0,
        OpeningPanels,
        OpeningLocks,
        Open,
        ClosingPanels,
        ClosingLocks
    }
    /// <summary>
    /// Declared without a modifier, so it is internal to the assembly.
    /// </summary>
    enum Alignment
    {
        TopLeft, TopCenter, TopRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight,
    }
    public enum RumbleState
    {
        Waiting,
        FadeIn,
        Sustain,
        FadeOut,
        Dead
    }
    public enum ExhaustState
    {
        On = 0,
        Starting,
        Off
    }
    public enum MusicState{ MenuMusic, LevelMusic, NULL }
    public enum EnvState { Mountain, Underground, Cold, Forest, Tech, NULL }
}
