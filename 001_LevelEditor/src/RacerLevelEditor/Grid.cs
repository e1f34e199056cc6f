/*
 * Sparse occupancy map from integer cell coordinates to segment template indices. It is stored in
 * a dictionary keyed by Vector2, so unset cells cost nothing and read back as -1. AddBlock,
 * FreeBlock and SetGridValue edit rectangles or single cells and invalidate the cached lookup.
 * GetNearestCells collects the distinct indices in a square around a pixel position and reuses
 * that result while the position stays in the same cell. GetSegment maps a screen point through
 * scroll and scale to a cell, and DrawGrid renders the cell lines and a tinted map area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RacerLevelEditor
{
    public class Grid
    {
        private int m_cellSize;
        private Dictionary<Vector2, int> m_gridHash;
        private List<int> m_tempCellRadius;
        /// <summary>
        /// Result of the last radius search. The pixel overload returns it unchanged while
        /// m_cachedPosition still matches.
        /// </summary>
        private IEnumerable<int> m_distinctSegments;
        /// <summary>
        /// (-1,-1) marks the cache as invalid. Every edit resets it to that value, because no cell
        /// computed from non-negative pixels can equal it.
        /// </summary>
        private Vector2 m_cachedPosition = new Vector2(-1, -1);
        
        public Grid(int width, int height, int cellSize)
        {
            // The initial capacity assumes about 7 percent of cells are filled, so a 100 by 100
            // grid reserves 700 entries. The dictionary still grows past this.
            m_gridHash = new Dictionary<Vector2, int>((int)(width * height * .07));
            // Reused buffer for GetNearestCells; 9 is only a starting capacity.
            m_tempCellRadius = new List<int>(9);
            this.Width = width;
            this.Height = height;
            m_cellSize = cellSize;
        }

        /// <summary>
        /// Multiplies the cell size by the scale, so cell size 32 at scale 2 is stored as 64.
        /// </summary>
        public Grid(int width, int height, int cellSize, int scale) : this(width, height, cellSize * scale)
        {
        }

        public int Width
        {
            get;
            set;
        }

        public int Height
        {
            get;
            set;
        }

        public int GridCellSize
        {
            get { return m_cellSize; }
        }
        
        public void SetGridValue(int x, int y, int value)
        {
            m_gridHash[new Vector2(x, y)] = value;
            m_cachedPosition = new Vector2(-1, -1);
        }

        /// <summary>
        /// Returns -1 for any cell never set or already freed, without checking the grid bounds.
        /// </summary>
        public int GetGridValue(int x, int y)
        {
            int value = -1;
            if (m_gridHash.ContainsKey(new Vector2(x, y)))
            {
                m_gridHash.TryGetValue(new Vector2(x, y), out value);
            }
            return value;
        }

        public bool OnGrid(int x, int y)
        {
            if (x >= 0 && x < this.Width && y >= 0 && y < this.Height)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Covers columns x to x+width-1 and rows y to y+height-1. Dictionary.Add throws
        /// ArgumentException if any cell is already occupied, and cells added before that point
        /// stay in place, so occupancy must be checked first.
        /// </summary>
        public void AddBlock(int x, int y, int width, int height, int templateIndex)
        {
            for (int xIndex = x; (xIndex < x + width); xIndex++)
            {
                for (int yIndex = y; (yIndex < y + height); yIndex++)
                {
                    m_gridHash.Add(new Vector2(xIndex, yIndex), templateIndex);
                }
            }
            m_cachedPosition = new Vector2(-1, -1);
        }

        /// <summary>
        /// Removing an unoccupied cell is not an error, so freeing cells that were never added does
        /// nothing.
        /// </summary>
        public void FreeBlock(int x, int y, int width, int height)
        {
            for (int xIndex = x; (xIndex < x + width); xIndex++)
            {
                for (int yIndex = y; (yIndex < y + height); yIndex++)
                {
                    m_gridHash.Remove(new Vector2(xIndex, yIndex));
                }
            }
            m_cachedPosition = new Vector2(-1, -1);
        }

        /// <summary>
        /// Converts a screen pixel to a cell. With x 250, scroll.X 150, cell size 32 and scale 0.5,
        /// (250+150)/16 gives column 25. Returns -1 for empty cells.
        /// </summary>
        public int GetSegment(int x, int y, Vector2 scroll, float scale)
        {
            int arrayX = (int)((x + scroll.X) / (m_cellSize * scale));
            int arrayY = (int)((y + scroll.Y) / (m_cellSize * scale));
            int value = -1;
            if (m_gridHash.ContainsKey(new Vector2(arrayX, arrayY)))
            {
                m_gridHash.TryGetValue(new Vector2(arrayX, arrayY), out value);
            }
            return value;
        }

        /// <summary>
        /// position is already in cell units, and radius 3 gives a 7 by 7 square. Off-grid cells,
        /// empty cells and cells holding -2 or -3 are skipped and duplicates are removed. The
        /// result is copied to a new list so that clearing m_tempCellRadius on the next call leaves
        /// it intact.
        /// </summary>
        public IEnumerable<int> GetNearestCells(Vector2 position, int radius)
        {
            m_tempCellRadius.Clear();
            Vector2 key = new Vector2();
            m_cachedPosition = position;
            int xPos = (int)position.X;
            int yPos = (int)position.Y;
            for (int x = xPos - radius; x <= xPos + radius; x++)
            {
                for (int y = yPos - radius; y <= yPos + radius; y++)
                {
                    key.X = x;
                    key.Y = y;
                    int id = -1;
                    if (m_gridHash.ContainsKey(key))
                    {
                        m_gridHash.TryGetValue(key, out id);
                    }
                    if (OnGrid(x, y) && id != -1 && id != -2 && id != -3) 
                    {
                        m_tempCellRadius.Add(id);
                    }
                }
            }
            m_distinctSegments = m_tempCellRadius.Distinct().ToList();
            return m_distinctSegments;
        }

        /// <summary>
        /// Turns pixels into a cell by integer division, so (100, 70) with cell size 32 becomes (3,
        /// 2). If that matches the last searched cell and nothing was edited since, the previous
        /// result is returned without a new search.
        /// </summary>
        public IEnumerable<int> GetNearestCells(Vector2 position)
        {
            position.X = (int)position.X / m_cellSize;
            position.Y = (int)position.Y / m_cellSize;
            if (position == m_cachedPosition)
            {
                return m_distinctSegments;
            }
            return GetNearestCells(position, 3);
        }
        
        /// <summary>
        /// Begins and ends its own sprite batch, so it must not be called while another Begin on
        /// the same batch is open.
        /// </summary>
        public void DrawGrid(SpriteBatch sprite, Vector2 scroll, Texture2D nullTexture, float scale, int screenWidth, int screenHeight)
        {
            sprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // Visible area widened by 100 pixels to the left, top and right and by 200 below the
            // screen; only cells wholly inside it are drawn.
            Rectangle gridRectangle = new Rectangle(-100, -100, screenWidth + 200, screenHeight + 300);
            float cellSize = m_cellSize * scale;
            // The loops run to Width and Height inclusive so the last column and row draw the
            // right and bottom border lines. The inner checks stop those border cells from drawing
            // lines outward.
            for (int y = 0; y <= Height; y++)
            {
                for (int x = 0; x <= Width; x++)
                {
                    Rectangle cellRectangle = new Rectangle(x * (int)cellSize - (int)scroll.X, y * (int)cellSize - (int)scroll.Y, (int)cellSize, (int)cellSize);
                    if (gridRectangle.Contains(cellRectangle))
                    {
                        if (x < Width)
                        {
                            sprite.Draw(nullTexture, new Rectangle(cellRectangle.X, cellRectangle.Y, (int)cellSize, 1), new Color(255, 0, 0, 100));
                        }
                        if (y < Height)
                        {
                            sprite.Draw(nullTexture, new Rectangle(cellRectangle.X, cellRectangle.Y, 1, (int)cellSize), new Color(255, 0, 0, 100));
                        }
                    }
                }
            }
            // Tints the whole map rectangle, clipped to the same widened area.
            Rectangle mapRectangle = new Rectangle((int)-scroll.X, (int)-scroll.Y, (int)cellSize * Width, (int)cellSize * Height);
            Rectangle intersection = Rectangle.Intersect(mapRectangle, gridRectangle);
            sprite.Draw(nullTexture, intersection, new Color(255, 0, 0, 100));
            sprite.End();
        }
    }
}
