/*
 * Wraps a MobileAreaVM as a node in an area tree, with links up to the parent and down to the
 * children. Neither constructor sets Children, so it stays null until assigned.
 */
using RenveTecCommon.Models;
using System.Collections.Generic;

namespace RenveTec.Models
{
    public class Area
    {
        /// <summary>
        /// Corresponding area client model
        /// </summary>
        public MobileAreaVM VM { get; private set; }

        /// <summary>
        /// Parent area
        /// </summary>
        public Area Parent { get; set; }

        /// <summary>
        /// Childrend area
        /// </summary>
        public List<Area> Children { get; set; }

        /// <summary>
        /// Area level
        /// </summary>
        public int Level
        {
            // Counts this area and each ancestor, so a root is level 1 and a grandchild of a root
            // is level 3. The parent chain must end in null or the loop never stops.
            get
            {
                var level = 0;
                var area = this;

                while (area != null)
                {
                    level++;
                    area = area.Parent;
                }

                return level;
            }
        }


        public Area(MobileAreaVM vm, Area parent)
        {
            VM = vm;
            Parent = parent;
        }

        /// <summary>
        /// Leaves Parent null, which makes this area a root.
        /// </summary>
        public Area(MobileAreaVM vm)
        {
            VM = vm;
        }
    }
}
