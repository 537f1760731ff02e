/*
 * Declares a skill type that adds nothing to the Skill base class.
 */
using UnityEngine;

public class SkillFire : Skill
{
    public SkillFire()
        : base()
    { }
}
