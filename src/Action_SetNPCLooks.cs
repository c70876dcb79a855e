/*
 * During generation, restyles each crew member target. It sets the face, body and hair sheet,
 * index and color, then the gender, then reapplies textures. A sheet or index of -1, or a null
 * color, keeps the crew member's current value for that part.
 */
using UnityEngine;

public class Action_SetNPCLooks : EventAction {

    private string entity;
    private int faceSheet;
    private int faceIndex;
    /// <summary>
    /// Nullable, so that null can mean keeping the current color, through the ?? fallback in
    /// Generate.
    /// </summary>
    private Color? faceColor;

    private int bodySheet;
    private int bodyIndex;
    private Color? bodyColor;

    private int hairSheet;
    private int hairIndex;
    private Color? hairColor;

    /// <summary>
    /// somethingElse stands for a random choice between male and female rather than a gender that
    /// is stored.
    /// </summary>
    private EntityGender entityGender;

    public Action_SetNPCLooks(string entityID,
        int faceNumber, int faceID, Color? faceCol,
        int bodyNumber, int bodyID, Color? bodyCol,
        int hairNumber, int hairID, Color? hairCol, EntityGender gender) {

        entity = entityID;

        faceSheet = faceNumber;
        faceIndex = faceID;
        faceColor = faceCol;

        bodySheet = bodyNumber;
        bodyIndex = bodyID;
        bodyColor = bodyCol;

        hairSheet = hairNumber;
        hairIndex = hairID;
        hairColor = hairCol;

        entityGender = gender;
    }

    public override void Generate() {

        if (!WillHappen())
            return;

        ForEachTarget(entity, (e) => {

            GameEntity gameEntity = e as GameEntity;
            // Only entities of crew member type are cast to Character, and all others are skipped.
            if (gameEntity != null && gameEntity.IsType(GameEntityType.crewMember)) {

                Character character = (Character)gameEntity;

                CrewMember crewMember = character.crewMember;

                // For example, faceSheet -1 with faceIndex 3 keeps the current face sheet but
                // selects index 3 on it. The trailing 0, 0 and Color.white are passed the same on
                // every call.
                crewMember.SetLooks(
                    faceSheet == -1 ? crewMember.faceModel.sheetNumber : faceSheet, 
                    faceIndex == -1 ? crewMember.faceModel.sheetIndex : faceIndex,
                    faceColor ?? crewMember.faceColor, 

                    bodySheet == -1 ? crewMember.bodyModel.sheetNumber : bodySheet,
                    bodyIndex == -1 ? crewMember.bodyModel.sheetIndex : bodyIndex,
                    bodyColor ?? crewMember.bodyColor, 

                    hairSheet == -1 ? crewMember.hairModel.sheetNumber : hairSheet,
                    hairIndex == -1 ? crewMember.hairModel.sheetIndex : hairIndex,
                    hairColor ?? crewMember.hairColor, 
                    0, 0, Color.white);

                // With somethingElse, FlipCoin(0.5f) returning true gives male, and false gives
                // female.
                if (entityGender != EntityGender.somethingElse)
                    crewMember.stats.SetGender(entityGender);
                else
                    crewMember.stats.SetGender((Utils.FlipCoin(0.5f) == true) ? EntityGender.male : EntityGender.female);

                if (character.paperDoll != null)
                    character.paperDoll.ApplyTextures();
            }
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_SetNPCLooks eventAction = new Action_SetNPCLooks(entity, faceSheet, faceIndex, faceColor, bodySheet, bodyIndex, bodyColor, hairSheet, hairIndex, hairColor, entityGender);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
