// Stand-in for the host program (RimWorld): only the members that src/ calls. Not the real game.
using System;
using Verse;

namespace RimWorld
{
    // Marks a static class whose fields the host fills with the defs of the fields' names.
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    public static class MessageTypeDefOf { public static MessageTypeDef TaskCompletion = new MessageTypeDef(); }
}
