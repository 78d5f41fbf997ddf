using UnityEngine;

public class LevelSection : MonoBehaviour
{
    private LevelSection[] nextSectionArr;
    public Transform[] EndPointArr;
    public GameObject EnterTrigger;
    private GameManager GM;
    private LevelManager LM;
    [Range(0, 10)]
    public int Difficulty = 5;

    private SectionStates sectionState = SectionStates.Upcoming;
    public SectionStates SectionState
    {
        get
        {
            return sectionState;
        }
        set
        {
            // Becoming Current registers this section with the manager, which marks the previous
            // one Passed, and then spawns the next pieces.
            switch (value)
            {
                case SectionStates.Current:
                    LM.CurrentSection = this;
                    CreateRandomSection();
                    break;
                case SectionStates.Branch:
                    break;
                case SectionStates.Upcoming:
                    break;
                case SectionStates.Passed:

                    break;
            }
            sectionState = value;
        }
    }

    /// <summary>
    /// Instances are looked up in Awake so they are ready before any trigger or physics step.
    /// </summary>
    void Awake()
    {
        GM = GameManager.Instance;
        LM = LevelManager.Instance;
    }

    void FixedUpdate()
    {
        // Once player 0 is more than 5 units past this section's origin along z, the state is set
        // to Branch, unless the section has been passed.
        if (SectionState != SectionStates.Passed && GM.GetPlayer(0).transform.position.z > transform.position.z + 5)
        {
            SectionState = SectionStates.Branch;
        }

        // Distance is measured to the first end point only.
        if (SectionState == SectionStates.Passed &&
            Vector3.Distance(GM.GetPlayer(0).transform.position, EndPointArr[0].position) > LM.DeleteDistance)
        { // Only applied to the first child
            Destroy(gameObject);
        }
    }

    void CreateRandomSection()
    {
        foreach (Transform Ep in EndPointArr)
        {
            // Spawns one randomly weighted section at each end point.
            Instantiate(LM.GetRandomSection(), Ep.position, Quaternion.identity);
        } 
    }

    void OnTriggerEnter(Collider other)
    {
        // The first racer to enter makes the section Current; a later one, in a two-player game,
        // finds it no longer Upcoming.
        if (other.CompareTag("Player") && SectionState == SectionStates.Upcoming)
        {
            SectionState = SectionStates.Current;
        }
    }
}
