namespace TLOEditor.Components.TLOParameter
{
    /// <summary>
    /// Localization settings of the user configuration ("Cfg.Usr.Loc"); no parameters of it are
    /// used yet.
    /// </summary>
    [TLOParameter("Loc")]
    class TLOLocalization
    {
    }
}
