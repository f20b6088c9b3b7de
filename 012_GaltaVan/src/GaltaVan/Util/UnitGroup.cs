/*
 * Named unit categories numbered from zero, plus None as the only negative value.
 */
namespace GaltaVan.Util
{
  enum UnitGroup
  {
    None = -1,

    Unknown = 0,
    CGM = 1,
    Force = 2,
    Power = 3,
    Electric = 4,
    Magnetic = 5,
    Illuminance = 6,
    Frequency = 7,
    Radiation = 8,// not quite...
    Substance = 9,
    Temperature = 10,//not quite...
  }
}
