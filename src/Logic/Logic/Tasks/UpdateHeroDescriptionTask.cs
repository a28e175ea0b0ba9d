namespace Logic
{
    /// <summary>
    /// The server sent a new hero description (LocationClient.setHeroDescription): once no scene is loading, the
    /// session checks the hero's inventory, army and spellbook and refreshes the map and the forms.
    /// </summary>
    class UpdateHeroDescriptionTask : CommonTask
    {
        public UpdateHeroDescriptionTask()
        {
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            GameCore.getSession().updateHeroDescription();
            return true;
        }
    }
}
