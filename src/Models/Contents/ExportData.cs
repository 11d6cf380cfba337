/*
 * Content record in the "base" repository that stores a string Data payload tagged with an integer
 * Type.
 */
using Develope.Contents;
using System;

#nullable disable

namespace GarraRex.Models.Contents
{
    public class ExportData : ContentBase
    {
        public override int Priority => 2;

        public ExportData() : base("ExportData") 
        {
            Repository = "base";
        }
        public virtual int Type { get; set; }

        public virtual string Data { get; set; }
    }
}
