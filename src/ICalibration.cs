/*
 * A recorded calibration, read-only: the entries it was made against, the identity, client and
 * location addresses it refers to, its date, and its pre and post data and notes.
 */
using System;
using Cal.CalIO;

namespace Cal.CalDB
{
    public interface ICalibration : ICalDataSourceProvider
    {
        IIdentity Identity { get; }
        IAddress IdentityAddress { get; }
        ICalibrator Calibrator { get; }
        IClient Client { get; }
        IAddress ClientAddress { get; }
        IClientLocation ClientLocation { get; }
        IAddress ClientLocationAddress { get; }
        IWorkstation Workstation { get; }
        IDisplays Display { get; }
        DateTime Date { get; }
        string Description { get; }
        string Name { get; }
        string PreData { get; }
        string PreNotes { get; }
        string PostData { get; }
        string PostNotes { get; }
    }
}
