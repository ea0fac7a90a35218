using System.Numerics;
 
// 1D scalar Kalman filter
class ScalarKalman {
    private readonly double _A;   // Process model state transition coefficient
    private readonly double _B;   // Process model control input coefficient
    private readonly double _H;   // Measurement update coefficient
    private double _Q;            // Process noise covariance, which is mean squared error
    private double _R;            // Measurement noise covariance, which is mean squared error
    private double _cov = double.NaN; // A posterior error covariance
    private double _x = double.NaN;   // A posteriori state estimate
 
    // Establish a one-dimensional Kalman filtering data processing model
    public ScalarKalman(double R, double Q, double A = 1.0, double B = 0.0, double H = 1.0) {
        _A = A;
        _B = B;
        _H = H;
        _Q = Q;
        _R = R;
    }
    // Prediction and update
    public double Filter(double measurement, double u = 0.0) {
        // NaN marks the filter as not yet seeded; the first measurement is returned unchanged, as
        // scaled by H.
        if (double.IsNaN(_x)) {
            // If it is the first load, no a priori/state is estimated
            _x = measurement / _H;
            // The first estimate is as uncertain as the measurement it comes from, R over H²; H
            // must not be zero here or in the line above.
            _cov = _R / (_H * _H);
        } else {
            // Forecast the state estimate for the next step - update the state vector a priori estimate
            double predX = _A * _x + _B * u;
            // With A = 1 the variance grows by Q on each step before the measurement reduces it
            // again.
            double predCov = _A * _A * _cov + _Q;   // Predict to update the covariance
            double K, lastZ;
 
            lastZ = _H * predX; // Predicted measurement for the current time derived from the predicted state: lastZ
            // Compute the Kalman gain K from the predicted error covariance predCov and the measurement noise variance _R
            K = predCov * _H / (_H * predCov * _H + _R);   // calculation of kalman gain
            // Calculate the optimal solution of the state equation, that is, the posterior estimate _x
            // Current measurement minus the predicted measurement lastZ, weighted by the Kalman gain K
            _x = predX + K * (measurement - lastZ);
            _cov = predCov - K * _H * predCov; // Calculate the posterior covariance error covariance
        }
        return _x;
    }
    public void SetProcessNoise(double q) {
        _Q = q;
    }
    public void SetMeasurementNoise(double r) {
        _R = r;
    }
    public double LastEstimate() {
        return _x;
    }
}
