/// <summary>
/// The camera modes: free fly, first person or split screen.
/// </summary>
public enum CameraModes
{
    FreeFly,
    FirstPerson,
    SplitScreen
};
