using System;
using CaldaDor.DataModel;
using UnityEngine;

namespace CaldaDor.Controller
{
    /// <summary>
    ///     The VisitorSlideContainerWalker class offers actions to do visits to SlideContainer.
    /// </summary>
    public static class VisitorSlideContainerWalker
    {
        #region Public methods

        /// <summary>
        ///     Visit the specified self and visitor.
        /// </summary>
        /// <param name="self">The Project object.</param>
        /// <param name="visitor">The visitor</param>
        /// <returns>True if continue visits, false else</returns>
        public static bool visit(this Project self, Func<object, bool> visitor)
        {
            // Only the project itself is visited; its contents are not walked.
            return visitor(self);
        }

        /// <summary>
        ///     Visit the specified self and visitor.
        /// </summary>
        /// <param name="self">The SlideContainer object.</param>
        /// <param name="visitor">The visitor</param>
        /// <returns>True if continue visits, false else</returns>
        public static bool visit(this SlideContainer self, Func<object, bool> visitor)
        {
            // The container is visited first; if the visitor rejects it, no slide is visited but
            // the result is still false.
            bool goon = visitor(self);
            if (goon)
            {
                foreach (Slide slide in self.slides)
                {
                    // Any child that stops the walk ends the whole walk immediately, skipping
                    // remaining slides.
                    if (!visit(slide, visitor, true))
                    {
                        return false;
                    }
                }
            }

            return goon;
        }

        /// <summary>
        ///     Visit the specified self and visitor.
        /// </summary>
        /// <param name="self">The Slide object.</param>
        /// <param name="visitor">The visitor</param>
        /// <param name="warnIfVisitIsStopped">If true prints a warning if visit is stopped</param>
        /// <returns>True if continue visits, false else</returns>
        public static bool visit(this Slide self, Func<object, bool> visitor, bool warnIfVisitIsStopped = true)
        {
            bool goon = visitor(self);
            // Marker and floorplan are visited even after the slide itself returned false, because
            // each step runs before goon is checked; only child slides and nodes are skipped.
            goon &= self.markerV3 == null || visit(self.markerV3, visitor);
            // The floorplan is passed to the visitor directly; it has no children to walk.
            goon &= self.floorplanDetails == null || visitor(self.floorplanDetails);

            if (goon && !self.slideNodes.isNullOrEmpty())
            {
                foreach (Slide slide in self.slideNodes)
                {
                    if (!visit(slide, visitor, true))
                    {
                        return false;
                    }
                }
            }

            if (goon && !self.nodes.isNullOrEmpty())
            {
                foreach (Node node in self.nodes)
                {
                    // Nodes are walked after all child slides, so a stop inside a child slide
                    // prevents any node of this slide from being visited.
                    if (!visit(node, visitor))
                    {
                        return false;
                    }
                }
            }

            return goon;
        }

        /// <summary>
        ///     Visit the specified self and visitor.
        /// </summary>
        /// <param name="self">The MarkerV3 object.</param>
        /// <param name="visitor">The visitor</param>
        /// <returns>True if continue visits, false else</returns>
        public static bool visit(this MarkerV3 self, Func<object, bool> visitor)
        {
            bool goon = visitor(self);
            if (goon && !self.slices.isNullOrEmpty())
            {
                foreach (SlicePack pack in self.slices)
                {
                    // Slice packs are leaves and go straight to the visitor; the first rejected
                    // pack ends the marker walk.
                    if (!visitor(pack))
                    {
                        return false;
                    }
                }
            }

            return goon;
        }

        /// <summary>
        ///     Visit the specified self and visitor.
        /// </summary>
        /// <param name="self">The Node object.</param>
        /// <param name="visitor">The visitor</param>
        /// <returns>True if continue visits, false else</returns>
        public static bool visit(this Node self, Func<object, bool> visitor)
        {
            bool goon = visitor(self);
            if (goon && !self.nodes.isNullOrEmpty())
            {
                foreach (Node node in self.nodes)
                {
                    if (!visit(node, visitor))
                    {
                        return false;
                    }
                }
            }

            return goon;
        }

        #endregion Public methods
    }
}
