using System;

namespace Zalvimex.Views.Controls
{
    /// <summary>
    /// Pure layout arithmetic of the cards carousel.
    ///
    /// Geometry, along the card axis X (coordinates relative to the left edge of the viewport):
    /// cards are spaced <see cref="Step"/> = card width + <see cref="Gap"/> apart.
    /// At Offset = 0 the first card starts at <see cref="SideMargin"/>.
    /// </summary>
    public static class CardsCarouselLayout
    {
        /// <summary>Viewport width (inclusive) above which the carousel shows two cards per snap
        /// position; below it, one.</summary>
        public const double WideMinWidth = 720;

        /// <summary>Inter-card gap.</summary>
        public const double Gap = 10;

        /// <summary>Left margin before the first card at Offset 0.</summary>
        public const double SideMargin = 12;

        /// <summary>Width kept free beside the cards so that the next card peeks in.</summary>
        public const double Peek = 24;

        /// <summary>Maximum width of a card when there is only one card.</summary>
        public const double MaxSingleCardWidth = 560;

        /// <summary>Cap on the height of the hero row.</summary>
        public const double MaxHeroHeight = 150;

        /// <summary>Floor below which the hero row is dropped altogether.</summary>
        public const double MinHeroHeight = 48;

        /// <summary>Vertical room kept clear when sizing the hero row from the viewport height.</summary>
        public const double VerticalMargins = 16;

        // Share of a card's width that must be visible for the card to count as visible.
        private const double VisibleShare = .6;

        /// <summary>Height of the hero row for a given viewport height and the height the cards row
        /// needs beneath it: whatever is left, capped at <see cref="MaxHeroHeight"/>, or 0 (the
        /// hero is dropped) when that remainder is below <see cref="MinHeroHeight"/>.</summary>
        public static double HeroHeight(double viewportHeight, double restOfCardHeight)
        {
            // Example: height 400, cards needing 300, gives 400 - 16 - 300 = 84; the result is
            // capped at 150.
            double candidate = Math.Clamp(viewportHeight - VerticalMargins - restOfCardHeight, 0, MaxHeroHeight);
            // A remainder under 48 drops the hero row entirely instead of showing a squashed one.
            return candidate < MinHeroHeight ? 0 : candidate;
        }

        /// <summary>Number of cards the carousel shows per snap position.</summary>
        public static int CardsPerPage(double width) => width >= WideMinWidth ? 2 : 1;

        /// <summary>Width of a single card for the given viewport width.</summary>
        /// <param name="cardsPerPage">result of <see cref="CardsPerPage"/>: several cards on one page
        /// share the width; a single card fills what is left after the margins.</param>
        public static double CardWidth(double width, int cardsPerPage, int count)
        {
            // A lone card is capped at 560 and does not reserve SideMargin or Gap, only the peek;
            // it is never negative.
            if (count <= 1)
            {
                return Math.Max(0, Math.Min(width - Peek, MaxSingleCardWidth));
            }

            // Example at width 800 with two per page: (800 - 12 - 20 - 24) / 2 = 372. At width 500
            // with one per page: 500 - 12 - 10 - 24 = 454.
            double w = cardsPerPage <= 1
              ? width - SideMargin - Gap - Peek
              : (width - SideMargin - Gap * cardsPerPage - Peek) / cardsPerPage;
            return Math.Max(0, w);
        }

        public static double Step(double cardWidth) => cardWidth + Gap;

        /// <summary>Snap index for an Offset: the nearest whole number of steps, clamped so that the
        /// last page stays full.</summary>
        public static int SnapIndex(double offset, double cardWidth, int count, int cardsPerPage)
        {
            // A zero card width still gives a positive step of Gap, so only a negative width trips
            // the guard below.
            double step = Step(cardWidth);
            if (count <= 0 || step <= 0)
            {
                return 0;
            }

            // With 5 cards and 2 per page the last index is 3, so the final snap still shows two
            // cards; fewer cards than a page gives 0.
            int maxIndex = Math.Max(0, count - Math.Max(1, cardsPerPage));
            // Rounds to the nearest step, with midpoints going to the even index per Math.Round.
            return Math.Clamp((int)Math.Round(offset / step), 0, maxIndex);
        }

        /// <summary>Offset to apply to move to <paramref name="index"/>.</summary>
        public static double OffsetOf(int index, double cardWidth) => index * Step(cardWidth);

        /// <summary>
        /// Range of card indices visible in the viewport at this Offset: the cards showing at least
        /// <see cref="VisibleShare"/> of their width; if none does, the card with the largest
        /// visible share. A <paramref name="cardWidth"/> of 0 yields the empty range (0, -1).
        /// </summary>
        public static (int FirstVisibleIndex, int LastVisibleIndex) VisibleRange(double offset, double cardWidth, double viewportWidth, int count)
        {
            if (count <= 0 || cardWidth <= 0)
            {
                return (0, -1);
            }

            double step = Step(cardWidth);
            int first = -1;
            int last = -1;
            int focus = 0;
            double best = -1;
            for (int i = 0; i < count; i++)
            {
                double left = SideMargin + (i * step) - offset;
                double right = left + cardWidth;
                // Share of the card clipped to the viewport [0, viewportWidth]; cards fully
                // outside give 0, never negative.
                double share = Math.Max(0, Math.Min(right, viewportWidth) - Math.Max(left, 0)) / cardWidth;
                // Strictly greater, so on equal shares the lower index keeps the focus.
                if (share > best)
                {
                    focus = i;
                    best = share;
                }

                if (share >= VisibleShare)
                {
                    if (first < 0)
                    {
                        first = i;
                    }

                    last = i;
                }
            }

            if (first >= 0)
            {
                return (first, last);
            }

            // Reached when no card reaches 60%, e.g. mid-scroll on a narrow viewport; a
            // single-card range is returned.
            return (focus, focus);
        }
    }
}
