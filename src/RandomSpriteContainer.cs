/*
 * Chooses a sprite variant that fits the current map and shares the choice with child components.
 * SetRandomSprite captures the current Random seed and starts a coroutine that waits for map
 * startup to finish. The coroutine keeps the spriteList entries that match the map's background
 * and colour variations, then picks one between Utils.BeginRandom and Utils.EndRandom using that
 * seed. It sets the chosen sprite on spriteRenderer and passes the index to every child
 * EntityComponentController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class RandomSpriteContainer : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public RandomSpriteVariation[] spriteList;

    public void SetRandomSprite()
    {
        // The seed is captured at call time, so the later pick uses the value Random had when the
        // sprite was requested.
        StartCoroutine(ChangeSpritesSometimeInTheFuture(UnityEngine.Random.seed));
    }

    private IEnumerator ChangeSpritesSometimeInTheFuture(int seed)
    {
        // The direct cast requires the current map to be a GameMap.
        var gameMap = (GameMap)MonoSingleton<IMap>.instance;

        //wait until the game has a concept of a map lol
        while (!gameMap.finishedStartup)
            yield return null;

        Utils.BeginRandom(seed);

        List<int> validSpriteIndices = new List<int>();
        BackgroundElementContainer backgroundVariation = null;
        MapImageEffectParameterContainer colourVariation = null;

        OutsideMap map = MonoSingleton<IMap>.instance as OutsideMap;
        if (map != null)
        {
            backgroundVariation = map.outsidePrefabs;
            colourVariation = map.effectParameters;
        }

        for (int i = 0; i < spriteList.Length; i++)
        {
            // An empty variation list matches any map. When the map is not an OutsideMap, both
            // variations stay null, so only entries with empty lists or a null element qualify.
            if ((spriteList[i].mapVariations.Length == 0 || spriteList[i].mapVariations.Contains(backgroundVariation)) 
             && (spriteList[i].colourVariations.Length == 0 || spriteList[i].colourVariations.Contains(colourVariation)))
            {
                validSpriteIndices.Add(i);
            }
        }

        if (validSpriteIndices.Count == 0)
        {
            // EndRandom is called on both exit paths so every BeginRandom has a matching end.
            Utils.EndRandom();
            yield break;
        }
        int spriteIndex = validSpriteIndices.GetRandom();

        if (spriteRenderer != null
            && spriteList[spriteIndex].sprite != null)
            spriteRenderer.sprite = spriteList[spriteIndex].sprite;

        var components = GetComponentsInChildren<EntityComponentController>();
        for (int i = 0; i < components.Length; i++)
        {
            // Children receive the index into spriteList even when that entry has no sprite.
            components[i].SetSpriteVariation(spriteIndex);
        }

        Utils.EndRandom();
    }

    [Serializable]
    public struct RandomSpriteVariation
    {
        public Sprite sprite;
        public BackgroundElementContainer[] mapVariations;
        public MapImageEffectParameterContainer[] colourVariations;
    }
}
