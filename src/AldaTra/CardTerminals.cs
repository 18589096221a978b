namespace AldaTra
{
    class CardTerminals
    {
        public static void LoadCardTerminals()
        {
            // Any non-null list sets the start flag, even an empty one; entries are only logged,
            // one line each.
            if (Settings.fullJsonExternalConfig.cardTerminals != null)
            {
                foreach (dynamic cardTerminal in Settings.fullJsonExternalConfig.cardTerminals)
                {
                    Logging.WriteLog(2, "Card reader", "info");
                }

                Settings.startBaxi = true;
            }
        }
    }
}
