using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace NothingEngine
{
    public class Helpers
    {
        /// <summary>
        /// Blocks the calling thread until the container is open.
        /// </summary>
        public static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            IAsyncResult result = storageDevice.BeginOpenContainer(saveGameName, null, null);

            // Wait for the WaitHandle to become signaled.
            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = storageDevice.EndOpenContainer(result);

            // Close the wait handle.
            result.AsyncWaitHandle.Close();

            return container;
        }

        /// <summary>
        /// Writes one Message and Stack Trace pair per exception, outermost first, following inner
        /// exceptions to the end. e must not be null.
        /// </summary>
        public static string BuildErrorMessage(Exception e)
        {
            string message = "";
            message += "Message: " + e.Message + "\n";
            message += "Stack Trace: " + e.StackTrace + "\n";
            if (e.InnerException != null)
            {
                message += BuildErrorMessage(e.InnerException);
            }
            return message;
        }

        /// <summary>
        /// How FindIntersect picks the Z of the intersection; None and Intersect both take point3's
        /// Z.
        /// </summary>
        public enum RealZProjection { None, Line1, Line2, Intersect}

        /// <summary>
        /// Scales the source to the destination's width or height while keeping the source's
        /// aspect. A 200x100 source into 400x400 gives (2,2) for Width and (4,4) for Height.
        /// </summary>
        public static Vector2 GetScaleMaintainAspect(Rectangle sourceRect, Rectangle destinationRect, MajorDirection aspectRatioMajorDirection)
        {
            Vector2 returnScale = new Vector2();
            // Source width and height must be non-zero. Target sizes are truncated to whole
            // pixels.
            float aspectRatioD = (float)(sourceRect.Width) / (float)(sourceRect.Height);
            switch (aspectRatioMajorDirection)
            {
                case MajorDirection.Width:
                    returnScale = Helpers.GetScale(sourceRect, new Rectangle(destinationRect.X, destinationRect.Y, destinationRect.Width, (int)(destinationRect.Width / aspectRatioD)));
                    break;
                case MajorDirection.Height:
                    returnScale = Helpers.GetScale(sourceRect, new Rectangle(destinationRect.X, destinationRect.Y, (int)(aspectRatioD * destinationRect.Height), destinationRect.Height));
                    break;
                // Fits the source's shorter side; a square source counts as wider and takes the
                // Height branch.
                case MajorDirection.SourceRectSmallest:
                    if (sourceRect.Width < sourceRect.Height)
                    {
                        returnScale = Helpers.GetScale(sourceRect, new Rectangle(destinationRect.X, destinationRect.Y, destinationRect.Width, (int)(destinationRect.Width / aspectRatioD)));
                    }
                    else
                    {
                        returnScale = Helpers.GetScale(sourceRect, new Rectangle(destinationRect.X, destinationRect.Y, (int)(aspectRatioD * destinationRect.Height), destinationRect.Height));
                    }
                    break;
                // Fits the source's longer side; a square source also takes the Height branch.
                case MajorDirection.SourceRectLargest:
                    if (sourceRect.Width > sourceRect.Height)
                    {
                        returnScale = Helpers.GetScale(sourceRect, new Rectangle(destinationRect.X, destinationRect.Y, destinationRect.Width, (int)(destinationRect.Width / aspectRatioD)));
                    }
                    else
                    {
                        returnScale = Helpers.GetScale(sourceRect, new Rectangle(destinationRect.X, destinationRect.Y, (int)(aspectRatioD * destinationRect.Height), destinationRect.Height));
                    }
                    break;
            }
            // A direction not listed leaves the scale at zero.
            return returnScale;
        }
        /// <summary>
        /// Per-axis ratio: 100x50 into 200x200 gives (2, 4).
        /// </summary>
        public static Vector2 GetScale(Rectangle sourceRect, Rectangle destinationRect)
        {
            return new Vector2()
            {
                X = (float)destinationRect.Width / (float)sourceRect.Width,
                Y = (float)destinationRect.Height / (float)sourceRect.Height
            };
        }

        protected static char[] breakableCharacters = new char[] { ' ', '-', '\t', '\\', '/', '.' };
        protected static char[] newLineCharacters = Environment.NewLine.ToCharArray();

        /// <summary>
        /// Wrap a string of text for strings that run past the boundries of its container.
        /// </summary>
        /// <param name="input">output string to wrap</param>
        /// <param name="font">Font to use when wrapping</param>
        /// <param name="bounds">rectangle of words contained withen its bounds</param>
        /// <returns></returns>
        public static string WrapText(string input, SpriteFont font, Rectangle bounds)
        {
            // Breaks go after a break character, which stays at the end of its line. If only "ab "
            // fits, "ab cd" becomes "ab \ncd".
            StringBuilder returnValue = new StringBuilder(input);

            //check to see if length of text is greater then box size.
            if (font.MeasureString(input).X <= bounds.Width)
            {
                //text length should be short enough to fit in control.
                return input;
            }

            //init string builder for output.			
            StringBuilder output = new StringBuilder();

            //we got some text to wrap now we need to get it ready.
            string remaining = input;
            string remainingPeek;
            //track position for insertion of return char.
            int positionInsert = 0;
            int lastPositionInsert = 0;
            //locate first break char - similar to ReadLine.
            int position = remaining.IndexOfAny(breakableCharacters);
            // The loop stops when no break character is left after the current one; the last line
            // is handled after the loop.
            while (position < returnValue.Length && position > 0)
            {
                // +1 incase we breaking on a character we want to keep.
                remainingPeek = returnValue.ToString(lastPositionInsert, position - lastPositionInsert + 1);

                font.MeasureString(remainingPeek);
                //a word wider than the bounds with no break before it on its line is kept whole.
                if (font.MeasureString(remainingPeek).X < bounds.Width || positionInsert <= lastPositionInsert)
                {
                    //well string is smaller then bounds so we store position.
                    positionInsert = position;
                    //find the next break character.
                    position = returnValue.ToString().IndexOfAny(breakableCharacters, position + 1);
                }
                else
                {
                    //we know our earlier break character will fit so insert a break in our returning string.
                    returnValue.Insert(positionInsert + 1, "\n");
                    //make sure we do not get into hard retrns where we have spaces
                    // since newline considered the text we are looking at.
                    returnValue.Replace("\n ", "\n");
                    //start the loop over again.
                    lastPositionInsert = positionInsert + 2;
                    //the break character being looked at has moved with the inserted line.
                    position = returnValue.ToString().IndexOfAny(breakableCharacters, lastPositionInsert);
                }
            }

            // take closer look at last line to see if it really fits. Need for different break character(s).
            string[] sbLinesInSpace = returnValue.ToString().Split('\n');
            // The last line is still too wide after the loop. It is rewrapped on its own, or
            // broken at the last fitting break character when it is the only line.
            if (font.MeasureString(sbLinesInSpace[sbLinesInSpace.Length - 1]).X > bounds.Width)
            {
                //fix for a test we did. Testing string did not have a space or break char. Just whole string
                //may need to put a check in for whether line is null or empty.
                if (sbLinesInSpace.Count() > 1)
                {
                    //let's clear and wrap the last line measured.
                    string lastLine = WrapText(sbLinesInSpace[sbLinesInSpace.Length - 1], font, bounds);
                    returnValue = new StringBuilder();
                    for (int i = 0; i < sbLinesInSpace.Length - 1; i++)
                    {
                        returnValue.AppendLine(sbLinesInSpace[i]);
                    }
                    returnValue.AppendLine(lastLine);
                }
                else
                {
                    returnValue.Insert(positionInsert + 1, "\n");
                    // make sure we do not get into hard retrns where we have spaces
                    //since newline considered the text we are looking at.
                    returnValue.Replace("\n ", "\n");
                    //start the loop over again.
                    lastPositionInsert = positionInsert + 2;
                }
            }

            //return the wrapped string.
            return returnValue.ToString();
        }

        /// <summary>
        /// Angle in radians from point1 to point2 in the XY plane, between -π and π. Z is ignored,
        /// and identical points give 0.
        /// </summary>
        public static float GetAngle(Vector3 point1, Vector3 point2)
        {
            return (float)System.Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);
        }

        /// <summary>
        /// Same as above, from reference to vector, computed in double before narrowing.
        /// </summary>
        public static float GetAngle(Vector2 reference, Vector2 vector)
        {
            return (float)System.Math.Atan2((double)vector.Y - (double)reference.Y, (double)vector.X - (double)reference.X);
        }

        /// <summary>
        /// Intersection of segments point1-point2 and point3-point4 in the XY plane. The result is
        /// (-1,-1,-1) when they are parallel or meet outside either segment.
        /// </summary>
        public static Vector3 FindIntersect(Vector3 point1, Vector3 point2, Vector3 point3, Vector3 point4, RealZProjection realZ)
        {
            Vector3 intersect = new Vector3(-1, -1, -1);
            float distA = point2.Y - point1.Y;
            float distB = point2.X - point1.X;
            float distC = point4.Y - point3.Y;
            float distD = point4.X - point3.X;
            float distE = point1.Y - point3.Y;
            float distF = point1.X - point3.X;
            float denominator = (distC * distB) - (distD * distA);
            float distNumA = (distD * distE) - (distC * distF);
            float distNumB = (distB * distE) - (distA * distF);

            // A denominator near zero means the lines are parallel or collinear.
            if (Math.Abs(denominator) <= 0.000001f)
            {
                return intersect;
            }
            else
            {
                float disA = distNumA / denominator;
                float disB = distNumB / denominator;
                // disA and disB run from 0 at each segment's first point to 1 at its second; end
                // points count as hits.
                if (disA < 0 || disA > 1 || disB < 0 || disB > 1)
                {
                    return intersect;
                }
                else
                {
                    // For (0,0,0)-(2,2,4) and (0,2,7)-(2,0,7), disA is 0.5 and the point is (1,1).
                    // Z is 2 for Line1, else 7.
                    float x = point1.X + disA * distB;
                    float y = point1.Y + disA * distA;
                    float z = point3.Z;
                    float distSlope1B, slope1, distSlope2B, slope2;
                    switch (realZ)
                    {
                        case RealZProjection.Line1:
                            distSlope1B = Vector2.Distance(new Vector2(point1.X, point1.Y), new Vector2(x, y));
                            slope1 = Vector2.Distance(new Vector2(point1.X, point1.Y), new Vector2(point2.X, point2.Y));
                            // Z is interpolated along the first segment by the intersection's
                            // share of its XY length.
                            z = Vector3.Lerp(point1, point2, distSlope1B / slope1).Z;
                            break;
                        case RealZProjection.Line2:
                            distSlope2B = Vector2.Distance(new Vector2(point3.X, point3.Y), new Vector2(x, y));
                            slope2 = Vector2.Distance(new Vector2(point3.X, point3.Y), new Vector2(point4.X, point4.Y));
                            z = Vector3.Lerp(point3, point4, distSlope2B / slope2).Z;
                            break;
                    }
                    return new Vector3(x, y, z);
                }
            }
        }
    }
}
