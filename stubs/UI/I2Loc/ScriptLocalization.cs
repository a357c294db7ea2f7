// Stand-in for I2 Localization (I2.Loc): the generated ScriptLocalization class, with only the terms the code reads.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTranslation(Term);
        }

        public static class Options
        {
            public static string Music { get { return Get("Options/Music"); } }
            public static string MusicToggle { get { return Get("Options/MusicToggle"); } }
            public static string VoIP { get { return Get("Options/VoIP"); } }
            public static string Enabled { get { return Get("Options/Enabled"); } }
            public static string Disabled { get { return Get("Options/Disabled"); } }
        }

        public static class Workshop_Mirus
        {
            public static string Equip { get { return Get("Workshop/Mirus/Equip"); } }
            public static string Equipped { get { return Get("Workshop/Mirus/Equipped"); } }
        }

        public static class Workshop_Projector
        {
            public static string Buy { get { return Get("Workshop/Projector/Buy"); } }
        }

        public static class HUD_Notification_Status
        {
            public static string Waiting { get { return Get("HUD/Notification/Status/Waiting"); } }
            public static string OpponentLeft { get { return Get("HUD/Notification/Status/OpponentLeft"); } }
            public static string OpponentDisconnected { get { return Get("HUD/Notification/Status/OpponentDisconnected"); } }
        }
    }
}
