/*
 * Defines a texture's sprite-area layout in two forms. UVSaveData is read by XmlSerializer, with
 * its areas in an untyped ArrayList. UVXSaveData is a binary-serializable form with the texture
 * path and a typed area list. UVSpriteLoader copies the areas from the first into the second.
 */
using System;					
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;

using SlimDX;
using SlimDX.Direct3D9;



namespace DXGraphics
{
    [Serializable]
    public class TextureAreaData
    {
        public string tagString;
        public int xOfset;
        public int yOfset;
        public int width;
        public int height;
        public int xCorner;
        public int yCorner;
        /// <summary>
        /// -1 marks an area whose real size was never recorded. UVSpriteLoader.BuildTagList then
        /// copies width and height into these fields and zeroes the corner.
        /// </summary>
        public int oldWidth = -1;
        public int oldHeight = -1;
    }

    [System.Xml.Serialization.XmlRootAttribute("UVSaveData", Namespace = "http://www.velnofen.com", IsNullable = false)]
    [System.Xml.Serialization.XmlInclude(typeof(TextureAreaData))]
    public class UVSaveData
    {
        public string TexturePath = "";

        public int textureXPos;		  // Starting draw position of texture
        public int textureYPos;       // Starting draw position of texture

        public int insertArrayWidth = 10;
        public int insertArrayHeight = 10;
        public int CurrentArea;
        public int insertArrayWidthOffset;
        public int insertArrayHeightOffset;
        public Color boundingBoxColor = ARGBColors.Yellow;


        /// <summary>
        /// Giving the element type lets XmlSerializer read each area as a repeated TextureAreaData
        /// element into the untyped list.
        /// </summary>
        [System.Xml.Serialization.XmlElement(typeof(TextureAreaData))]
        public ArrayList UVAreaList = new ArrayList();

    }


    [System.Serializable]
    public class UVXSaveData
    {
        public string TexturePath = "";
        public List<TextureAreaData> UVAreaList = new List<TextureAreaData>();
    }

}
