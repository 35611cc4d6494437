namespace Evmetix.Live.Ink.DocumentModel
{
    /// <summary>
    /// Implements an action area that originates from a pad paper document
    /// </summary>
    class PadActionAreaImpl : ActionArea
    {
        private Evmetix.nPadReader.PidgetGroup _pidgetGroup;
        private Evmetix.nPadReader.Pidget _pidget;
        
        public PadActionAreaImpl(Page page, Evmetix.nPadReader.Pidget pidget)
            : base(page)
        {
            _pidget = pidget;
            _pidgetGroup = pidget.PidgetGroup;
            Name = _pidget.Name;
            Id = _pidget.Id;
            //pidgetGroup position - is relative to parent (page)
            Location = new Position(_pidgetGroup.Position.Top, _pidgetGroup.Position.Left);
            //pidgetGroup position in pattern - is as dot
            Position = new Position(_pidgetGroup.Bounds.Top, _pidgetGroup.Bounds.Left);
            WidthAsAd = _pidgetGroup.Bounds.Width;
            HeightAsAd = _pidgetGroup.Bounds.Height;
        }
    }
}
