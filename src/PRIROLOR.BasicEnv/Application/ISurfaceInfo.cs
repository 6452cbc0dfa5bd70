/*
 * Holds the measured data for one surface as a Rows by Columns grid of ISegmentInfo, together with
 * surface-level results stored as short values and short arrays. Every member except Rows, Columns
 * and Segments has a counterpart with the same name and type on ISegmentInfo.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface ISurfaceInfo
    {
        int Rows
        {
            get;
            set;
        }
        int Columns
        {
            get;
            set;
        }

        /// <summary>
        /// Rows and Columns are separate settable properties, and nothing here ties them to this
        /// array's dimensions, so code that replaces the array should update both counts to match.
        /// </summary>
        ISegmentInfo[,] Segments 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Members come in pairs with Z and A suffixes, such as PressureZ and PressureA, and each
        /// pair holds the same quantity in two variants.
        /// </summary>
        short PressureZ 
        {
            get;
            set;
        }
        
        short PressureA 
        {
            get;
            set;
        }
        
        short[] IntensityZ 
        {
            get;
            set;
        }
        
        short[] IntensityA 
        {
            get;
            set;
        }
        
        short[] PIA_Index 
        {
            get;
            set;
        }
        
        short[] PIZ_Index 
        {
            get;
            set;
        }
        
        short[] PowerZ 
        {
            get;
            set;
        }
        
        short[] PowerA 
        {
            get;
            set;
        }

        short[] PressureCPBZ 
        {
            get;
            set;
        }
        
        short[] PressureCPBA 
        {
            get;
            set;
        }
        
        short[] IntensityCPBZ 
        {
            get;
            set;
        }
        
        short[] IntensityCPBA 
        {
            get;
            set;
        }
        
        short[] PICPB_Index 
        {
            get;
            set;
        }
        
        short[] PowerCPBZ 
        {
            get;
            set;
        }
        
        short[] PowerCPBA 
        {
            get;
            set;
        }
        
        short[] StatusCPB 
        {
            get;
            set;
        }

        short StatusBroadbandZ 
        {
            get;
            set;
        }

        short StatusBroadbandA 
        {
            get;
            set;
        }

        bool Excluded 
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike most of the per-segment fields, which also appear on ISegmentInfo without a
        /// surface-level copy here, this CPB array is repeated at surface level.
        /// </summary>
        short[] DynamicCapabilityCPB
        {
            get;
            set;
        }
    }
}
