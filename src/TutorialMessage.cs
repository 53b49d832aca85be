namespace ImprovedXnaGame
{
    /// <summary>
    /// A nextable message waits for the Next button; the others wait for the action their ID names.
    /// </summary>
    public class TutorialMessage
    {
        public string Text;
        public bool Nextable;
        public TutorialMessageID ID;

        public TutorialMessage(string text, bool nextable, TutorialMessageID id = TutorialMessageID.None)
        {
            Text = text;
            Nextable = nextable;
            ID = id;
        }
    }
}
