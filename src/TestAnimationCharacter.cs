/// <summary>
/// DefaultAnimationCharacter subclass that adds nothing of its own.
/// </summary>
public class TestAnimationCharacter : DefaultAnimationCharacter
{
}
