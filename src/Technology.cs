/*
 * Models one researchable technology: its five per-science required levels, a flags category built
 * from which of those levels are positive, and whether it has been achieved. Visibility and
 * achievability are judged by comparing the requirements with a TechTree's current levels.
 * Constructing with register true binds the instance to TechTree.current and registers it there,
 * so a current tree must exist before then. SetAchieved later reports state changes back to that
 * bound tree, and Clone and SwitchParameters copy requirement data between instances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Technology {

    // Characteristics
    private string techName;
    private string techDescription;
    private int techLevel;
    /// <summary>
    /// Static, so one value governs every technology: a requirement may exceed the tree's level by
    /// at most this much and still be shown, e.g. requirement 8 against level 3 gives 5, which
    /// passes.
    /// </summary>
    public static int ViewableLevelRange = 5;

    // States
    private bool hasBeenAchieved;

    // The scientific category of the technology [Uniques content when combined]
    [Flags]
    public enum Science { none = 0, chemistry = 1, sociology = 2, biology = 4, physics = 8, information = 16 }
    /// <summary>
    /// Computed once in the constructor; SwitchParameters changes the requirement fields but does
    /// not recompute this.
    /// </summary>
    private Technology.Science technologyCategory;

    // Access technology parameters
    internal int chemistry;  // required level
    internal int sociology;  // required level
    internal int biology;    // required level
    internal int physics;    // required level
    internal int information;// required level
    internal int id;
    /// <summary>
    /// Defaults to -1 in the constructor; here it is only stored and passed on by Clone.
    /// </summary>
    internal int preq;

    // Managing technology
    private TechTree parentTree;

    // Getters
    public string name {
        get { return techName; }
    }
    public string description {
        get { return techDescription; }
    }
    public int level {
        get { return techLevel; }
    }
    public bool achieved {
        get { return hasBeenAchieved; }
    }
    public Science techCategory {
        get { return technologyCategory; }
    }
    public Science mainCategory {
        get {
            // Ties resolve in the order chemistry, sociology, biology, physics, information, e.g.
            // biology 4 and physics 4 gives biology; with all requirements zero the maximum is 0
            // and chemistry is returned.
            int maxScience = Mathf.Max(chemistry, sociology, biology, physics, information);
            if (maxScience == chemistry) return Science.chemistry;
            if (maxScience == sociology) return Science.sociology;
            if (maxScience == biology) return Science.biology;
            if (maxScience == physics) return Science.physics;
            if (maxScience == information) return Science.information;
            return Science.none;
        }
    }
    public int NumBranches {
        get {
            int count = 0;
            if (chemistry > 0) count++;
            if (sociology > 0) count++;
            if (biology > 0) count++;
            if (physics > 0) count++;
            if (information > 0) count++;
            return count;
        }
    }
    public List<Science> Branches {
        get {
            // A new list is built on each call, in enum order, holding only sciences with a
            // positive requirement.
            List<Science> branches = new List<Science>();
            if (chemistry > 0) branches.Add(Science.chemistry); 
            if (sociology > 0) branches.Add(Science.sociology); 
            if (biology > 0)   branches.Add(Science.biology); 
            if (physics > 0)   branches.Add(Science.physics); 
            if (information > 0) branches.Add(Science.information);
            return branches;
        }
    }

    internal int arrayIndex {
        // Treats ids as starting at 1, so id 1 maps to index 0.
        get { return id - 1; }
    }

    // Constructor
    internal Technology(int id, string name, string descr, int level, int cheReq = 0, int socReq = 0, int bioReq = 0, int phyReq = 0, int itReq = 0, int preq = -1, bool register = true) {

        // Save important infos
        this.id = id;
        this.preq = preq;

        // Save characteristics
        this.techName           = name;
        this.techDescription    = descr;
        this.techLevel          = level;

        // Save state
        this.hasBeenAchieved    = false;

        // Save requisites
        this.chemistry          = cheReq;
        this.sociology          = socReq;
        this.biology            = bioReq;
        this.physics            = phyReq;
        this.information        = itReq;

        // Save category
        this.technologyCategory = (cheReq > 0 ? Science.chemistry : Science.none) 
                                | (socReq > 0 ? Science.sociology : Science.none)
                                | (bioReq > 0 ? Science.biology : Science.none)
                                | (phyReq > 0 ? Science.physics : Science.none)
                                | (itReq > 0 ? Science.information : Science.none);

        // Register to tree
        if (register) {
            // The tree is captured at construction time; a Clone(false) copy keeps parentTree
            // null, so its SetAchieved never reaches a tree.
            parentTree = TechTree.current;
            TechTree.current.RegisterTechnology(this);
        }
    }

    internal bool CanBeAchieved(TechTree tree) {
        // Every one of the five tree levels must reach its requirement; a zero requirement is met
        // by any non-negative level.
        return tree.chemistryLevel  >= this.chemistry
            && tree.sociologyLevel  >= this.sociology
            && tree.biologyLevel    >= this.biology
            && tree.physicsLevel    >= this.physics
            && tree.informationLevel>= this.information;
    }

    public bool IsAvailable(TechTree tree) {
        // Checked before the tutorial shortcut, so achieved technologies stay hidden even in the
        // tutorial galaxy.
        if (hasBeenAchieved)
            return false;
        if(MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
            return true;
        // Differences go negative when the tree is ahead, and those always pass the range test.
        return this.chemistry - tree.chemistryLevel <= ViewableLevelRange
            && this.sociology - tree.sociologyLevel <= ViewableLevelRange
            && this.biology   - tree.biologyLevel   <= ViewableLevelRange
            && this.physics   - tree.physicsLevel   <= ViewableLevelRange
            && this.information - tree.informationLevel <= ViewableLevelRange;
    }

    public bool IsOffBranchAvailable(TechTree tree) {
        // Returns on the first branch that differs from mainCategory and tests only that one, e.g.
        // biology 6 and physics 2 gives main biology and checks physics alone; single-branch
        // technologies end at false.
        foreach (var branch in Branches) {
            if (branch != mainCategory) {
                switch(branch) {
                    case Science.biology: return this.biology - tree.biologyLevel <= ViewableLevelRange;
                    case Science.chemistry: return this.chemistry - tree.chemistryLevel <= ViewableLevelRange;
                    case Science.information: return this.information - tree.informationLevel <= ViewableLevelRange;
                    case Science.physics: return this.physics - tree.physicsLevel <= ViewableLevelRange;
                    case Science.sociology: return this.sociology - tree.sociologyLevel <= ViewableLevelRange;
                }
            }
        }
        return false;
    }

    public void SetAchieved(bool achieved, bool updateTree = true) {
        // Leaving early on an unchanged state keeps the tree from being told about a change that
        // did not happen.
        if (hasBeenAchieved == achieved) return;
        hasBeenAchieved = achieved;
        if (updateTree && parentTree != null)
            parentTree.SetTechState(this, achieved);
    }

    public Technology Clone(bool register) {
        return new Technology(this.id, this.name, this.description,
            this.level, this.chemistry, this.sociology, this.biology, 
            this.physics, this.information, this.preq, register);
    }

    /// <summary>
    /// Copies only the five requirement levels; name, id, preq, category and achieved state are
    /// left as they were.
    /// </summary>
    public void SwitchParameters(Technology tech) {
        this.chemistry = tech.chemistry;
        this.sociology = tech.sociology;
        this.biology = tech.biology;
        this.physics = tech.physics;
        this.information = tech.information;
    }

    /// <summary>
    /// True only when exactly one requirement is positive and the other four are exactly zero; any
    /// negative value makes it false.
    /// </summary>
    public bool IsHomogenic() {
        if (chemistry > 0 && sociology == 0 && biology == 0 && physics == 0 && information == 0)
            return true;
        if (chemistry == 0 && sociology > 0 && biology == 0 && physics == 0 && information == 0)
            return true;
        if (chemistry == 0 && sociology == 0 && biology > 0 && physics == 0 && information == 0)
            return true;
        if (chemistry == 0 && sociology == 0 && biology == 0 && physics > 0 && information == 0)
            return true;
        if (chemistry == 0 && sociology == 0 && biology == 0 && physics == 0 && information > 0)
            return true;
        return false;
    }

    /// <summary>
    /// Runs the same five tests as IsHomogenic and returns that single level, or -1 when the
    /// technology is not homogenic.
    /// </summary>
    public int GetHomogenicLevel() {
        if (chemistry > 0 && sociology == 0 && biology == 0 && physics == 0 && information == 0)
            return chemistry;
        if (chemistry == 0 && sociology > 0 && biology == 0 && physics == 0 && information == 0)
            return sociology;
        if (chemistry == 0 && sociology == 0 && biology > 0 && physics == 0 && information == 0)
            return biology;
        if (chemistry == 0 && sociology == 0 && biology == 0 && physics > 0 && information == 0)
            return physics;
        if (chemistry == 0 && sociology == 0 && biology == 0 && physics == 0 && information > 0)
            return information;
        return -1;
    }
}
