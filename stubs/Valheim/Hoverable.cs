// Stand-in for the game: something that shows a name and a hover text when looked at.
public interface Hoverable
{
    string GetHoverText();

    string GetHoverName();
}
