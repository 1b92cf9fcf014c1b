using System;
using dorritix.avd;

// Starts the engine, books a room, joins it and leaves, printing each result.
// The native library is the stand-in of stubs/avd_sdk; its server runs in this process.
AVDEngine engine = AVDEngine.instance();
engine.onInitResult += result => Console.WriteLine($"onInitResult: {result}");
engine.onScheduleRoomResult += (callId, result, roomId) => Console.WriteLine($"onScheduleRoomResult: {result} {roomId}");
engine.onCancelRoomResult += (callId, result, roomId) => Console.WriteLine($"onCancelRoomResult: {result} {roomId}");
engine.onUninitResult += result => Console.WriteLine($"onUninitResult: {result}");

Console.WriteLine($"initAsync: {engine.initAsync("http://localhost:8080", "example-key", "example-secret")}");
Console.WriteLine($"getVersion: {engine.getVersion()}");
Console.WriteLine($"scheduleRoomAsync: {engine.scheduleRoomAsync("Example room", "A first meeting", "app-room-1", "example-room", "owner", "", "", "owner", 10)}");

Room room = Room.obtain("example-room");
room.onJoinResult += result => Console.WriteLine($"onJoinResult: {result}");
Console.WriteLine($"joinAsync: {room.joinAsync("user1", "User One", "")}");
Console.WriteLine($"getRoomName: {room.getRoomName()}");
Console.WriteLine($"leave: {room.leave()}");
Console.WriteLine($"cancelRoomAsync: {engine.cancelRoomAsync("example-room")}");
Console.WriteLine($"uninit: {engine.uninit()}");
