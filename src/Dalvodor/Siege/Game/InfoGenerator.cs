/*
 * Builds the list of stats shown for one card at a given level. GetCardStats walks the meta rule's
 * stat entries in order. A few control keys change the unit, the level or the popup unit, and
 * every other entry goes to ProcessStatRule. ProcessStatRule parses options out of the key and
 * format strings, reads per-level integer lists from either the card's or the unit's stat table,
 * and appends one formatted detail to the main or popup list. Most formats treat stored integers
 * as thousandths and show the difference to the next level as upgrade text. GetStatValues and
 * GetUnscaledStatValues fetch the current and next values for the integer formats.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public static class InfoGenerator
    {
        /// <summary>
        /// Returns a new StatDisplay filled from metaRule.Stats, or an empty one when Stats is
        /// null. The level is used directly as an index into each stat list, so level 0 reads the
        /// first entry, and a level past the list's end throws from the List indexer.
        /// </summary>
        public static StatDisplay GetCardStats(
            BattleRuleset battleRuleset,
            MetaCardRule metaRule,
            CardRule battleRule,
            int level
        )
        {


            StatDisplay stats = new StatDisplay();

            // card summon override
            UnitRule unitRule = battleRuleset.GetUnitRule(battleRule.SpawnsUnit);

            if (metaRule.Stats != null)
            {
                for (int i = 0; i < metaRule.Stats.Length; i++)
                {
                    string key = metaRule.Stats[i].Stat;
                    string format = metaRule.Stats[i].Format;

                    // Control keys are applied as they are met, so a switchUnit or addLevel entry
                    // only affects entries listed after it; earlier entries have already used the
                    // old unit or level. Their format holds an integer read with int.Parse, which
                    // throws on non-numeric text.
                    if ( key == "switchUnit")
                    {
                        unitRule = battleRuleset.GetUnitRule(int.Parse(format));
                    }
                    else if (key == "addLevel")
                    {
                        // Shifts the index for the entries that follow: level 2 with format "1"
                        // reads index 3, and index 4 for the upgrade.
                        level += int.Parse(format);
                    }
                    else if (key == "popupUnit")
                    {
                        // Stored on the display itself; this entry adds no stat detail.
                        stats.unitId = int.Parse(format);
                    }
                    else
                    {
                        // Passes the current unit and level, as changed by any earlier control
                        // entries.
                        ProcessStatRule(stats, battleRuleset, key, format, metaRule, battleRule, unitRule, level);
                    }



                }
            }


            return stats;
        }

        /// <summary>
        /// Turns one stat entry into a StatDisplayDetail and appends it to stats. The key may carry
        /// up to three ';'-separated parts and the format a format name followed by option tokens.
        /// Both are split before the lookup name and the format name are used.
        /// </summary>
        private static void ProcessStatRule(
            StatDisplay stats,
            BattleRuleset battleRuleset,
            string key,
            string format,
            MetaCardRule metaRule,
            CardRule battleRule,
            UnitRule unitRule,
            int level
        )
        {

            // The title starts as the localized full key and is replaced below when the key has
            // parts.
            StatDisplayDetail stat = new StatDisplayDetail {key = key, title = I2.Loc.ScriptLocalization.Get(key), value = string.Empty, upgrade = string.Empty};

            bool popup = false;

            // For a key "a;b;c", "a" is the name looked up in the stat table, "b" becomes the
            // detail's key and "c" is the localization term for its title. For "a;b" the title
            // comes from "b". Splitting into at most 3 parts leaves any further ';' inside the
            // title term.
            if (key.IndexOf(';') >= 0) {
                char[] splitter = { ';' };
                string[] keysplits = key.Split(splitter, 3);
                key = keysplits[0];
                stat.key = keysplits[1];

                if (keysplits.Length == 3) {
                    stat.title = I2.Loc.ScriptLocalization.Get(keysplits[2]);
                } else {

                    stat.title = I2.Loc.ScriptLocalization.Get(keysplits[1]);
                }

                    
            }

            bool showUpgrade = true;
            bool useUnitStats = false;
            string denominator = null;
            // The first part is the format name and each later token is an option. Any
            // unrecognized token becomes the denominator stat name, so when there are several the
            // last one wins. For example, "numminusextra;u;armor" reads the unit table and
            // subtracts the armor stat.
            if (format.IndexOf(';') >= 0)
            {
                char[] splitter = { ';' };
                string[] formatsplits = format.Split(splitter);
                format = formatsplits[0];

                for (int index = 1; index < formatsplits.Length; index++)
                {
                    switch (formatsplits[index])
                    {
                        case "u":
                            useUnitStats = true;
                            break;
                        case "button":
                            stat.displayPopupButton = true;
                            break;
                        case "popup":
                            popup = true;
                            break;
                        case "noupgrade":
                            showUpgrade = false;
                            break;
                        default:
                            denominator = formatsplits[index];
                            break;
                    }
                }
            }

            int currentStat = 0;
            int nextStat = 0;
            // The "u" option picks the unit's table, which is the spawned unit or the one set by
            // switchUnit; otherwise the card's own table is used. A key missing from the chosen
            // table throws from the dictionary indexer.
            Dictionary<string, List<int>> statRules = useUnitStats ? unitRule.Stats : battleRule.Stats;

            switch (format)
            {

                // Shows whole units, because the stored thousandths are truncated by integer
                // division: 2500 with a next value of 3700 shows 2 with upgrade 1. No upgrade text
                // appears when the values match or when this is the last level.
                case "num":
                    GetStatValues(key, statRules, level, ref currentStat, ref nextStat);
                    stat.value = currentStat.ToString();
                    if (nextStat != currentStat && showUpgrade)
                        stat.upgrade = (nextStat - currentStat).ToString();
                    break;
                // Shows the raw stored integer with no division by 1000.
                case "unscalednum":
                    GetUnscaledStatValues(key, statRules, level, ref currentStat, ref nextStat);
                    stat.value = currentStat.ToString();
                    if (nextStat != currentStat && showUpgrade)
                        stat.upgrade = (nextStat - currentStat).ToString();
                    break;
                // Both stats are read as thousandths and the value is key minus denominator: 3000
                // and 1000 give 2. The upgrade is computed only when the key's list has a next
                // level, and the denominator's list is then also read at level + 1.
                case "numminusextra":
                {
                    float minus = ((float)statRules[key][level] /1000f) - ((float)statRules[denominator][level] / 1000f);
                    stat.value = minus.ToString();
                    if (statRules[key].Count > (level + 1))
                    {
                        float minusNext = ((float)statRules[key][level + 1] / 1000f) - ((float)statRules[denominator][level + 1] / 1000f);
                        if (minusNext != minus && showUpgrade)
                            stat.upgrade = $"{(minusNext - minus):0.##}";
                    }

                    break;
                }
                case "numdivextra":
                {
                    // Multiplies the two thousandth values: 2000 and 1500 give 3.
                    float divide = ((float)statRules[key][level] / 1000f) * ((float)statRules[denominator][level] / 1000f);
                    stat.value = divide.ToString();
                    if (statRules[key].Count > (level + 1))
                    {
                        float divideNext = ((float)statRules[key][level + 1] / 1000f) * ((float)statRules[denominator][level + 1] / 1000f);
                        if (divideNext != divide && showUpgrade)
                            stat.upgrade = $"{(divideNext - divide):0.##}"; 
                    }
                    break;
                }

                // Shows one decimal place for the value, e.g. 1200 shows 1.2, while the upgrade
                // text keeps up to two.
                case "float":
                    float fl = (float) statRules[key][level] / 1000f;
                    stat.value = $"{fl:0.#}";
                    if (statRules[key].Count > (level + 1))
                    {
                        float flNext = (float)statRules[key][level + 1] / 1000f;
                        if (flNext != fl && showUpgrade)
                            stat.upgrade = $"{(flNext - fl):0.##}";
                    }
                        

                    break;

                // Maps the raw stored value onto four localized bands: below 4100 slow, below 6900
                // normal, below 9500 fast, and very fast otherwise. For example, 5000 shows the
                // normal text. This format sets no upgrade text.
                case "movementSpeed":
                {
                    GetUnscaledStatValues(key, statRules, level, ref currentStat, ref nextStat);
                    if (currentStat < 4100)
                    {
                        stat.value = I2.Loc.ScriptLocalization.Get("CardInfo_Move_Slow");
                    }
                    else if (currentStat < 6900)
                    {
                        stat.value = I2.Loc.ScriptLocalization.Get("CardInfo_Move_Normal");
                    }
                    else if (currentStat < 9500)
                    {
                        stat.value = I2.Loc.ScriptLocalization.Get("CardInfo_Move_Fast");
                    }
                    else if (currentStat >= 9500)
                    {
                        stat.value = I2.Loc.ScriptLocalization.Get("CardInfo_Move_VeryFast");
                    }


                    break;
                }

                case "attackDuration":
                    // Converts thousandths to seconds with one decimal and puts them into the
                    // localized CountdownSeconds pattern: 1500 gives 1.5.
                    float ad = (float)statRules[key][level] / 1000f;
                    stat.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"{ad:F1}");
                    if (statRules[key].Count > (level + 1))
                    {
                        float adNext = (float)statRules[key][level + 1] / 1000f;
                        if (adNext != ad && showUpgrade)
                            stat.upgrade = $"{(adNext - ad):0.##}";
                    }

                    break;

                case "decay":
                    // Shown as maxHealth divided by the key stat, both raw, so 1000 over 50 gives
                    // 20. maxHealth must exist in the same table and reach the same level.
                    float de = (float)statRules["maxHealth"][level] / (float)statRules[key][level];
                    stat.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"{de:0.#}");
                    if (statRules[key].Count > (level + 1))
                    {
                        float deNext = (float)statRules["maxHealth"][level + 1] / (float)statRules[key][level + 1];
                        if (deNext != de && showUpgrade)
                            stat.upgrade = $"{(deNext - de):0.##}";
                    }

                    break;

                    case "regen":
                        // The thousandth value is multiplied by the match's GameSpeedMultiplier,
                        // which is also read as thousandths: 5000 at 2000 gives 10. It is shown
                        // with a leading '+' and a trailing '/' inside the CountdownSeconds
                        // pattern, with no decimals.
                        float rg = (float)statRules[key][level] / 1000f * (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        stat.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"+{rg:0}/");
                        if (statRules[key].Count > (level + 1))
                        {
                            float rgNext = (float)statRules[key][level + 1] / 1000f * (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                            if (rgNext != rg && showUpgrade)
                                stat.upgrade = $"{(rgNext - rg):0.##}";
                        }
                        break;

                case "percent":

                   // Converts thousandths to a percentage, so 250 gives 25%. The upgrade is the
                   // difference in percentage points, without the '%' sign.
                   float percent = (float)statRules[key][level] / 1000f * 100f;
                   stat.value = $"{percent:0.##}%";
                   if (statRules[key].Count > (level + 1))
                   {
                        float percentNext = (float)statRules[key][level + 1] / 1000f * 100f;
                        if (percentNext != percent && showUpgrade)
                            stat.upgrade = $"{(percentNext - percent):0.##}";
                   }

                    break;

                case "percentextra":
                    // Integer percent of the key over the denominator, truncated, so 1 / 3 shows
                    // 33%. Each level divides by its own denominator.
                    int pe = statRules[key][level] * 100 / statRules[denominator][level];
                    stat.value = $"{pe:0.##}%";
                    if (statRules[key].Count > (level + 1))
                    {
                        int peNext = statRules[key][level + 1] * 100 / statRules[denominator][level + 1];
                        if (peNext != pe && showUpgrade)
                            stat.upgrade = (peNext - pe).ToString();
                    }

                    break;

                // Uses the same scaling as percent with a '-' prefix, so 100 shows -10%. The
                // upgrade is the plain difference.
                case "negativepercent":

                    float negativePercent = (float)statRules[key][level] / 1000f * 100f;
                    stat.value = $"-{negativePercent:0.##}%";
                    if (statRules[key].Count > (level + 1))
                    {
                        float negativePercentNext = (float)statRules[key][level + 1] / 1000f * 100f;
                        if (negativePercentNext != negativePercent && showUpgrade)
                            stat.upgrade = $"{(negativePercentNext - negativePercent):0.##}";
                    }

                break;
                // Uses the same scaling as percent with a '+' prefix.
                case "positivepercent":

                    float positivePercent = (float)statRules[key][level] / 1000f * 100f;
                    stat.value = $"+{positivePercent:0.##}%";
                    if (statRules[key].Count > (level + 1))
                    {
                        float positivePercentNext = (float)statRules[key][level + 1] / 1000f * 100f;
                        if (positivePercentNext != positivePercent && showUpgrade)
                            stat.upgrade = $"{(positivePercentNext - positivePercent):0.##}";
                    }

                    break;
                case "managain":

                    // Scaled like regen, but shown with up to three decimals and with the '+'
                    // placed outside the localized pattern.
                    float managain = (float)statRules[key][level] / 1000f * (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                    stat.value = $"+{string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"{managain:0.###}/")}";
                    if (statRules[key].Count > (level + 1))
                    {
                        float managainNext = (float)statRules[key][level + 1] / 1000f * (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        if (managainNext != managain && showUpgrade)
                            stat.upgrade = $"{(managainNext - managain):0.##}";
                    }

                    break;

                case "duration":

                    // Divides by the speed multiplier instead of multiplying: at a multiplier of
                    // 2000, a stored 6000 shows 3.
                    float dur = (float)statRules[key][level] / 1000f / (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                    stat.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"{dur:0.##}");
                    if (statRules[key].Count > (level + 1))
                    {
                        float durNext = (float)statRules[key][level + 1] / 1000f / (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        if (durNext != dur && showUpgrade)
                            stat.upgrade = $"{(durNext - dur):0.##}";
                    }

                    break;
                case "durationdivextra":

                    // Divides the key by the denominator and then by the speed multiplier, all
                    // read as thousandths: 6000 over 2000 at multiplier 1000 gives 3.
                    float durdiv = (float) statRules[key][level] / 1000f / ((float)statRules[denominator][level] / 1000f) / (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                    stat.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"{durdiv:0.##}");
                    if (statRules[key].Count > (level + 1))
                    {
                        float durdivnext = (float)statRules[key][level + 1] / 1000f / ((float)statRules[denominator][level + 1] / 1000f) / (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        if (durdivnext != durdiv && showUpgrade)
                            stat.upgrade = $"{(durdivnext - durdiv):0.##}";
                    }

                    break;
                case "persecdivextra":

                    // The key over the denominator, unrounded, before the speed scaling: 7 / 2 is
                    // 3.5.
                    float psdiv = (float)statRules[key][level] / statRules[denominator][level] / (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                    // Shown with a trailing '/' inside the CountdownSeconds pattern, like regen.
                    stat.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"{psdiv:0.##}/");
                    if (statRules[key].Count > (level + 1))
                    {
                        float psdivNext = (float)statRules[key][level + 1] / statRules[denominator][level + 1] / (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        if (psdivNext != psdiv && showUpgrade)
                            stat.upgrade = $"{(psdivNext - psdiv):0.##}";
                    }

                    break;

                case "persecmultiextra":

                    // Divides the key by the product of the speed multiplier and the denominator,
                    // all read as thousandths. For example, 10000 with multiplier 1000 and
                    // denominator 2000 gives 5, shown with no decimals.
                    float psmulti = (float) statRules[key][level] / 1000f / (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f * ((float)statRules[denominator][level] / 1000f));
                    stat.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"{psmulti:0}/");
                    if (statRules[key].Count > (level + 1))
                    {
                        float psmultiNext = (float)statRules[key][level + 1] / 1000f / (battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f  * ((float)statRules[denominator][level + 1] / 1000f));
                        if (psmultiNext != psmulti && showUpgrade)
                            stat.upgrade = $"{(psmultiNext - psmulti):0.##}";
                    }

                    break;

                case "persecpercent":

                    // Scaled like percent and rounded to a whole number in the value text: 120
                    // gives +12%/ inside the pattern.
                    float psper = (float)statRules[key][level] / 1000f * 100f;
                    stat.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), $"+{psper:0}%/");
                    if (statRules[key].Count > (level + 1))
                    {
                        float psperNext = (float)statRules[key][level + 1] / 1000f * 100f;
                        if (psperNext != psper && showUpgrade)
                            stat.upgrade = $"{(psperNext - psper):0.##}";
                    }

                    break;

                default:
                    // Any other format name is treated as a localization term and shown as fixed
                    // text, with no stat lookup and no upgrade.
                    stat.value = I2.Loc.ScriptLocalization.Get(format);
                    break;
            }
            
            // Details with the popup option go to the popup list; all others go to the main list.
            if(popup) {
                stats.popupStats.Add(stat);
            } else {
                stats.stats.Add(stat);
            }
        }

        /// <summary>
        /// Gets whole-unit current and next values by integer division by 1000. When level is the
        /// last index, next equals current, so callers show no upgrade.
        /// </summary>
        private static void GetStatValues(
            string key,
            Dictionary<string, List<int>> statRules,
            int level,
            ref int currentStat,
            ref int nextStat
        )
        {
            currentStat = statRules[key][level] / 1000;
            if (statRules[key].Count > (level + 1))
            {
                nextStat = statRules[key][level + 1] / 1000;
            }
            else
            {
                nextStat = currentStat;
            }
        }

        /// <summary>
        /// Works like GetStatValues but without the division, for stats stored in display units.
        /// </summary>
        private static void GetUnscaledStatValues(
            string key,
            Dictionary<string, List<int>> statRules,
            int level,
            ref int currentStat,
            ref int nextStat
        )
        {
            currentStat = statRules[key][level];
            if (statRules[key].Count > (level + 1))
            {
                nextStat = statRules[key][level + 1];
            }
            else
            {
                nextStat = currentStat;
            }
        }

        
    }
}
