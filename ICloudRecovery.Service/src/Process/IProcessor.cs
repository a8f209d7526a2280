/*
 * A single method takes untyped data and returns an integer result.
 */
namespace ICloudRecovery.Service.Process {
    public interface IProcessor {
        int Process(object data);
    }
}
