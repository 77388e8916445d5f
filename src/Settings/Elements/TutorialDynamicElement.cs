/*
 * Pairs a long value with a System.Type; Type is null by default.
 */
using System;

namespace MelleVel.Settings.Elements
{
    public struct TutorialDynamicElement
    {
        public long Value;
        public Type Type;
    }
}
