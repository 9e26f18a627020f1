/*
 * Level menu variant that lists only chapters whose id is "endless" in any letter case, shows a
 * fixed localized description, and sets its own cell prefab path before base start-up.
 */
using UnityEngine;
using System.Collections.Generic;
using Config;
using Screens.LevelMenu.Managers;
using Screens.LevelMenu.Models;
using Screens.LevelMenu.Views;
using HackmeGameUtils;

namespace Screens.EndlessLevels.Managers {
    public class EndlessLevelMenuManager : LevelMenuManager {
        
        protected override void initValuesFromConfig() {

            // Comparison goes through ToLower, so "Endless" and "ENDLESS" both match.
            List<Chapter> endlessChapters = this.config.chapters.FindAll((ch) => ch.id.ToLower() == "endless");

            this.setupArrayLevelsFromChapters(endlessChapters);
        }

        protected override void updateRewardLabelAndDescription() {
            this.descriptionLevelLabel.GetComponent<LocalizableText>().key = "endless.description";
            this.descriptionLevelLabel.GetComponent<LocalizableText>().updateText();
        }

        protected override void Start() {
            // Assigned before base.Start is called, so the path is in place during base start-up.
            this.pathToCellPrefab = "Prefabs/Screens/EndlessLevelMenu/EndlessLevelDescriptionCell";

            base.Start();
        }
    }
}
