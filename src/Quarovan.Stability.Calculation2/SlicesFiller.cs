/*
 * Fills one slice with soil strength, stresses and pore pressures by sampling the pre-processed
 * column at the slice's centre x. It first sets the pore pressure load on the surface and the
 * hydrostatic pore pressure, which every slice receives. It then looks up the soil area just above
 * the slice bottom and, only when an area is found, sets strength, weight, load, total stress and
 * pore pressure. `PreProces` must be assigned before the first call.
 */
using System;
using Quarovan.Geotechnics.WaternetCreator;
using Quarovan.Geotechnics.Soils;

namespace Quarovan.Stability.Calculation2
{
    public class SlicesFiller
    {
        public PreProcesStabilityCalculation PreProces { get; set; }

        public void FillSlicesByInterpolation(Slice slice, double deltaValue)
        {
            // The column must retrieve its data before any of its properties are read, so this
            // call comes before every read below.
            InterpolationColumn interpolationColumn = PreProces.GetColumnAtX(slice.XCenter);
            interpolationColumn.RetrieveColumnData();

            slice.PoreOnSurface = interpolationColumn.PoreOnSurface;

            double topAngle = interpolationColumn.TopAngle;
            // The surface pore pressure acts along the sloped top, whose length is `Width /
            // cos(topAngle)`. The vertical component is therefore always `-PoreOnSurface * Width`.
            // For example, pressure 10 and width 2 on a flat top (angle 0) give a horizontal
            // component of 0 and a vertical component of -20.
            double height = slice.PoreOnSurface * slice.Width / Math.Cos(topAngle);

            slice.HPoreOnSurface = height * Math.Sin(topAngle);
            slice.VPoreOnSurface = -height * Math.Cos(topAngle);

            double zFreaTop = interpolationColumn.ZFrea;

            double GammaWater = PreProces.Waternet.UnitWeight;
            // The pressure is clamped at zero when the slice bottom lies above the phreatic level.
            // For example, a phreatic level of 5, a bottom of 2 and a unit weight of 10 give 30,
            // while a bottom of 6 gives 0.
            slice.HydrostaticPorePressure = Math.Max(0, (zFreaTop - slice.ZCenterBottom) * GammaWater);

            // Sampling `deltaValue` above the centre bottom picks the area that holds the slice
            // base rather than the one below it. When no area is found, the steps below are
            // skipped and the slice keeps only the values set above.
            InterpolationArea interpolationArea =
                interpolationColumn.getArea(slice.ZCenterBottom + deltaValue);

            if (interpolationArea != null)
            {
                interpolationArea.DetermineParameters();

                // this method has to know which factor is which, normally this is vice versa
                double xUpperCenter = 0.5 * (interpolationArea.TopLeftPoint.XCoordinate +
                                             interpolationArea.BottomLeftPoint.XCoordinate);
                double xLowerCenter = 0.5 * (interpolationArea.TopRightPoint.XCoordinate +
                                             interpolationArea.BottomRightPoint.XCoordinate);

                double aLeft = interpolationArea.MultiplicationFactorCPhiLeft;
                // The factor varies linearly in x: it equals `aLeft` at the mean x of the left
                // edge points and the right factor at the mean x of the right edge points. For
                // example, a left factor of 1.0 at x=0, a right factor of 0.8 at x=10 and a slice
                // centre at 5 give a=-0.02 and a factor of 0.9.
                double a = (aLeft - interpolationArea.MultiplicationFactorCPhiRight) / (xUpperCenter - xLowerCenter);
                double multiplicationFactor = a * (slice.XCenter - xUpperCenter) + aLeft;

                switch (interpolationArea.ShearStrengthModel)
                {
                    case ShearStrengthModel.MohrCoulomb:
                        slice.Cohesion = interpolationArea.Cohesion * multiplicationFactor;
                        slice.Phi = interpolationArea.Phi * multiplicationFactor;
                        break;
                    // Both undrained models set the same values: the scaled Su as cohesion, a
                    // friction angle of zero, and POP, OCR and PGrens copied from the area. Any
                    // other model leaves the slice's cohesion and phi unchanged.
                    case ShearStrengthModel.SuTable:
                        {
                            slice.Cohesion = interpolationArea.Su * multiplicationFactor;
                            slice.Phi = 0;
                            slice.POP = interpolationArea.POP;
                            slice.OCR = interpolationArea.OCR;
                            slice.PGrens = interpolationArea.PGrens;
                        }
                        break;
                    case ShearStrengthModel.ConstantPreOverburdenPressure:
                        {
                            slice.Cohesion = interpolationArea.Su * multiplicationFactor;
                            slice.Phi = 0;
                            slice.POP = interpolationArea.POP;
                            slice.OCR = interpolationArea.OCR;
                            slice.PGrens = interpolationArea.PGrens;
                        }
                        break;
                }

                slice.Dilatancy = interpolationArea.Dilatancy;
                slice.SoilStress = interpolationArea.SoilStress;

                slice.Weight = slice.SoilStress * slice.Width;
                slice.ExternalLoad = (interpolationColumn.UniformLoadPermMagnitude + interpolationColumn.UniformLoadTempMagnitude) * slice.Width;
                slice.LoadStress = interpolationColumn.UniformLoadPermMagnitude + interpolationColumn.UniformLoadTempMagnitude;
                slice.PoreOnSurface = interpolationColumn.PoreOnSurface;

                // Total stress is soil stress plus surface pore pressure plus uniform load,
                // floored at zero.
                slice.TotalStress = Math.Max(0, slice.SoilStress + slice.PoreOnSurface + slice.LoadStress);
                slice.DegreeofConsolidationPorePressure = interpolationArea.AanpasPore;
                slice.PiezometricPorePressure = interpolationArea.PnLinePore;
                slice.PorePressureDueToDegreeOfConsolidationLoad = interpolationArea.PorePressureDueToDegreeofConsolidationLoad;
                slice.TotalPorePressure =
                    slice.DegreeofConsolidationPorePressure + slice.PiezometricPorePressure +
                    slice.PorePressureDueToDegreeOfConsolidationLoad;

                slice.EffectiveStress = slice.TotalStress - slice.TotalPorePressure;
                // When pore pressure exceeds total stress, it is lowered to equal total stress, so
                // effective stress never goes negative. For example, a total stress of 50 and a
                // pore pressure of 60 become 50 and 0.
                if (slice.EffectiveStress < 0)
                {
                    slice.TotalPorePressure = slice.TotalPorePressure + slice.EffectiveStress;
                    slice.EffectiveStress = 0;
                }
            }
        }
    }
}
