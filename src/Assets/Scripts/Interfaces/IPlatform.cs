/*
 * A platform that reports which languages it offers for selection.
 */
using System.Collections.Generic;
using Assets.Scripts.Enums;

namespace Assets.Scripts.Interfaces
{
    public interface IPlatform
    {
        List<Language> GetAvailableLanguages();
    }
}
