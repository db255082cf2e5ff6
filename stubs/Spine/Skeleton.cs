// Stand-in for the Spine runtime (Spine.Skeleton, Slot, SlotData, Attachment): only slots
// with a current attachment name and a tint color, written for the project's callers. Not Spine's code.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class SlotData
    {
        public SlotData(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>What a slot shows; only the name is modelled.</summary>
    public class Attachment
    {
        public Attachment(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() { return Name; }
    }

    public class Slot
    {
        UnityEngine.Color color = UnityEngine.Color.white;

        public Slot(SlotData data) { Data = data; }

        public SlotData Data { get; }
        /// <summary>The current attachment, or null when the slot shows nothing.</summary>
        public Attachment Attachment { get; set; }

        public void SetColor(UnityEngine.Color color) { this.color = color; }
        public UnityEngine.Color GetColor() { return color; }

        public override string ToString() { return Data.Name; }
    }

    public class Skeleton
    {
        readonly List<Slot> slots = new List<Slot>();

        public Skeleton(IEnumerable<string> slotNames)
        {
            if (slotNames != null)
                foreach (var name in slotNames) slots.Add(new Slot(new SlotData(name)));
        }

        public IReadOnlyList<Slot> Slots { get { return slots; } }

        /// <summary>The slot with this name, or null.</summary>
        public Slot FindSlot(string slotName)
        {
            foreach (var slot in slots)
                if (slot.Data.Name == slotName) return slot;
            return null;
        }

        /// <summary>Shows the named attachment in the slot (null clears it). Unknown slots throw, as in Spine.</summary>
        public void SetAttachment(string slotName, string attachmentName)
        {
            var slot = FindSlot(slotName);
            if (slot == null) throw new ArgumentException("Slot not found: " + slotName, nameof(slotName));
            slot.Attachment = attachmentName == null ? null : new Attachment(attachmentName);
        }
    }
}
