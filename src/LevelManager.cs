/*
 * Picks level sections at random, weighted by how close each is to a current difficulty. Each slot
 * of _probabilitiesArr holds the weight of the section at the same index in LevelSectionsArr, and
 * _maxRange holds their sum. Setting CurrentDifficulty recomputes both, and GetRandomSection draws
 * from them. Start must create the slots before the first recompute, because ResetProbabilities
 * writes to existing list entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour
{
    private static LevelManager instance;

    public LevelSection[] LevelSectionsArr;
    public LevelSection FirstSection;
    public float DeleteDistance = 300;

    private LevelSection currentSection;
    private List<int> _probabilitiesArr = new List<int>();
    private int _maxRange;

    private int currentDifficulty;

    public static LevelManager Instance
    {
        get
        {
            // Lazily finds a manager already in the scene, or else creates a hidden, unsaved
            // holder object and adds one to it.
            if (instance == null)
            {
                instance = FindObjectOfType<LevelManager>();
                if (instance == null)
                {
                    GameObject container = new GameObject();
                    container.hideFlags = HideFlags.HideAndDontSave;
                    instance = container.AddComponent<LevelManager>();
                }
            }

            return instance;
        }
    }

    public LevelSection CurrentSection
    {
        get
        {
            return currentSection;
        }
        set
        {
            // Replacing the current section marks the previous one Passed before the new one is
            // stored.
            if (currentSection != null)
                currentSection.SectionState = SectionStates.Passed;
            currentSection = value;
        }
    }
    public int CurrentDifficulty
    {
        get
        {
            return currentDifficulty;
        }
        set
        {
            currentDifficulty = value;
            ResetProbabilities();
        }
    }

    private void PopulateProbabilities()
    {
        for (int i = 0; i < LevelSectionsArr.Length; i++)
        {
            _probabilitiesArr.Add(0);
        }
    }

    private void ResetProbabilities()
    {
        _maxRange = 0;
        for (int i = 0; i < LevelSectionsArr.Length; i++)
        {
            // The weight is 3 minus the gap to the current difficulty. At difficulty 5, a section
            // of 4 gets 2 and one of 5 gets 3. Sections 3 or more apart get 0.
            _probabilitiesArr[i] = Mathf.Max(0, 3 - Mathf.Abs(CurrentDifficulty - LevelSectionsArr[i].Difficulty));
            _maxRange += _probabilitiesArr[i];
        }
    }

    private void Start()
    {
        PopulateProbabilities();
        ResetProbabilities();
    }

    private void Update()
    {

    }

    public void InitLevel()
    {
    }

    public LevelSection GetRandomSection()
    {
        // Cumulative-weight draw: with weights 2, 0, 3 and _maxRange 5, a roll of 0 or 1 returns
        // section 0, and 2 to 4 returns section 2. A zero-weight entry is never picked.
        int rand = Random.Range(0, _maxRange);
        int prob = 0;
        for (int i = 0; i < _probabilitiesArr.Count; i++)
        {
            prob += _probabilitiesArr[i];
            if (rand < prob)
            {
                return LevelSectionsArr[i];
            }
        }
        // Reached when all weights are zero: the roll is then 0 and no running sum exceeds it.
        Debug.LogError("No random section could be found.");
        return null;
    }

}
